/*
 * Lets the user choose a keyboard lighting type (standard, white, or full color with a touchpad or
 * lightbar extra) and saves the choice to the registry. The constructor runs a fixed sequence:
 * exit if another copy runs, apply translated labels from qkblang.ini, scale the window to the
 * screen, set up two EventLog writers, end two named processes, then call LoadReg and LoadUI.
 * LoadReg reads capability bits and the saved type into currentKb, and may send commands through
 * SetWmi and SetWmiInt64, which write "w_arg<n>^<value>" entries to inlog. Click handlers change
 * only currentKb and call UpdateUi to redraw. Save_Click writes currentKb back and ends the
 * process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Timers;
using System.Globalization;   // 语言标码
using System.Threading;       // 调用方法


namespace QueKb
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Event log that receives the command entries from SetWmi and SetWmiInt64. It is assigned
        /// in the constructor before LoadReg runs, because LoadReg may call them.
        /// </summary>
        EventLog inlog;
        /// <summary>
        /// Written only by Save_Click, with a single entry.
        /// </summary>
        EventLog outlog;

        /// <summary>
        /// Values held in currentKb and in the registry value kbtype, and switched on by UpdateUi.
        /// nodefine (999) is also the default LoadReg uses when no type has been saved.
        /// </summary>
        enum kbtype : int
        {
            normal = 0,
            white = 1,
            colorNoTp = 2,
            colorWtTp = 3,
            colorWtLightbar = 4,
            colorAll = 5,
            nodefine = 999
        }

        /// <summary>
        /// LoadReg sets this to 1 when bit 0x400000 of the registry value WMI82 is present, and
        /// leaves it at 0 otherwise.
        /// </summary>
        int Support3LedKB = 0;
        /// <summary>
        /// LoadReg sets this to 1 when bit 0x40000000 of WMI82 is present.
        /// </summary>
        int SupportWhiteLedKB = 0;
        /// <summary>
        /// LoadReg copies this straight from the registry value SupportTpColor, so it can hold any
        /// Int16, not only 0 or 1.
        /// </summary>
        int SupportTpColor = 0;
        /// <summary>
        /// Registry.GetValue and SetValue take the full path starting with the hive name, as given
        /// here.
        /// </summary>
        string HotkeyRegKey = "HKEY_CURRENT_USER\\Software\\hotkey\\";
        /// <summary>
        /// Holds kbtype, which Save_Click writes and LoadReg reads on the next start.
        /// </summary>
        string UserRegKey = "HKEY_CURRENT_USER\\Software\\hotkey\\userdefine";
        /// <summary>
        /// Kept as a plain int so registry numbers can be stored into it and compared with it
        /// directly. It stays nodefine until LoadReg sets it.
        /// </summary>
        int currentKb = (int)kbtype.nodefine;

        /// <summary>
        /// Design size from the XAML, captured after InitializeComponent and before FitWindowSize
        /// rescales the window.
        /// </summary>
        double _dbRawWidth = 0.0;
        double _dbRawHeight = 0.0;

        /// <summary>
        /// Win32 INI reader. It copies the value of key in section from filePath into retStr, or
        /// def when the section or key is absent.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]//预定义函数
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);

        
        /// <summary>
        /// PrevInstance runs first, so a second copy exits before it can end processes or write
        /// commands. The English texts are set before LoadMultiLanguage so that it overwrites only
        /// keys found in the INI file. inlog must be assigned before LoadReg.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            PrevInstance();
            // English defaults. For cultures starting with "en-", LoadMultiLanguage returns early
            // and these texts remain.
            lbl_color.Content = "FULL COLOR KEYBOARD";
            lbl_white.Content = "ILLUMINATED WHITE KEYBOARD";
            lbl_normal.Content = "STANDARD KEYBOARD";
            lbl_tp.Content = "COLORED TOUCHPAD";
            LoadMultiLanguage();

            // Read after FitWindowSize would be too late, because that method divides these values
            // by the screen ratio.
            _dbRawWidth = this.Width;
            _dbRawHeight = this.Height;
            FitWindowSize();
            // Setting Source and Log writes nothing yet. Entries go out later through WriteEntry.
            outlog = new EventLog();
            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log = "OutLog";

            inlog = new EventLog();
            inlog.Source = "PowerBiosServerSource";
            inlog.Log = "PowerBiosServerLog";
            // Runs before LoadReg, so the named processes have been ended before any command entry
            // is written.
            CloseAP();            
            // LoadReg sets currentKb and calls UpdateUi. LoadUI then chooses the visible panel and
            // checkbox states from other registry values.
            LoadReg();
            LoadUI();            

        }
        /// <summary>
        /// Turns the current culture name into an INI section name, then, for each key found in
        /// qkblang.ini next to the executable, replaces a control's text and sets its font to
        /// Calibri. For example, "es-MX" is lower-cased to "es-mx" and read from section "es".
        /// </summary>
        public void LoadMultiLanguage()
        {
            // 代入标题
            StringBuilder strBuilder = new StringBuilder(255);   //声明一个StringBuilder类型的变量.
            // Passed as the default, so a result of "null" means the key was absent and the
            // control keeps its text. The same StringBuilder is reused, and each call replaces its
            // content.
            string strKey = "null";
            // Buffer size in characters. Longer INI values are cut short to fit.
            int iSize = 255;
            // 获取路径
            string strPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            // 读取语言代码
            string strCulture = CultureInfo.CurrentCulture.Name.ToLower();

            FontFamily labelFont = new System.Windows.Media.FontFamily("Calibri");
            try
            {

                // Contains, not StartsWith, decides each match, and the tests run in order, so the
                // first listed code found anywhere in the name wins. A culture that matches none,
                // such as "fr-fr", is used unchanged as the section name.
                if (strCulture.Contains("en-"))
                {
                    return;
                }
                else if (strCulture.Contains("es"))
                {
                    strCulture = "es";

                }
                else if (strCulture.Contains("de"))
                {
                    strCulture = "de";

                }
                else if (strCulture.Contains("it"))
                {
                    strCulture = "it";

                }
                else if (strCulture.Contains("ja"))
                {
                    strCulture = "ja";

                }
                else if (strCulture.Contains("ko"))
                {
                    strCulture = "ko";

                }
                else if (strCulture.Contains("th-th"))
                {
                    strCulture = "th-th";

                }
                else if (strCulture.Contains("tr-tr"))
                {
                    strCulture = "tr-tr";

                }
                else if (strCulture.Contains("vi-vn"))
                {
                    strCulture = "vi-vn";

                }
                else if (strCulture.Contains("ru"))
                {
                    strCulture = "ru";

                }

                //*现代语言
                if (System.IO.File.Exists(strPath + "\\qkblang.ini"))
                {
                    GetPrivateProfileString(strCulture, "title", strKey, strBuilder, iSize, strPath + "\\qkblang.ini");
                    if (strBuilder.ToString() != "null")
                    {
                        text_title.Text = strBuilder.ToString();
                        text_title.FontFamily = labelFont;
                    }
                    // title_tp goes to the touchpad title, which LoadUI shows in place of
                    // text_title on touchpad layouts.
                    GetPrivateProfileString(strCulture, "title_tp", strKey, strBuilder, iSize, strPath + "\\qkblang.ini");
                    if (strBuilder.ToString() != "null")
                    {
                        text_title_tp.Text = strBuilder.ToString();
                        text_title_tp.FontFamily = labelFont;
                    }
                }

                //*全彩键盘
                if (System.IO.File.Exists(strPath + "\\qkblang.ini"))
                {
                    GetPrivateProfileString(strCulture, "fullkb", strKey, strBuilder, iSize, strPath + "\\qkblang.ini");
                    if (strBuilder.ToString() != "null")
                    {
                        lbl_color.Content = strBuilder.ToString();
                        lbl_color.FontFamily = labelFont;
                    }
                }

                // 白灯键盘
                if (System.IO.File.Exists(strPath + "\\qkblang.ini"))
                {
                    GetPrivateProfileString(strCulture, "whitekb", strKey, strBuilder, iSize, strPath + "\\qkblang.ini");
                    if (strBuilder.ToString() != "null")
                    {
                        lbl_white.Content = strBuilder.ToString();
                        lbl_white.FontFamily = labelFont;

                        // The whitekb text also labels the check_kb checkbox.
                        check_kb.Content = strBuilder.ToString();
                        check_kb.FontFamily = labelFont;
                    }
                }

                if (System.IO.File.Exists(strPath + "\\qkblang.ini"))
                {
                    // standkb replaces the label of the standard keyboard choice.
                    GetPrivateProfileString(strCulture, "standkb", strKey, strBuilder, iSize, strPath + "\\qkblang.ini");
                    if (strBuilder.ToString() != "null")
                    {
                        lbl_normal.Content = strBuilder.ToString();
                        lbl_normal.FontFamily = labelFont;
                    }
                }

                if (System.IO.File.Exists(strPath + "\\qkblang.ini"))
                {
                    GetPrivateProfileString(strCulture, "kbtouchpad", strKey, strBuilder, iSize, strPath + "\\qkblang.ini");
                    if (strBuilder.ToString() != "null")
                    {
                        lbl_tp.Content = strBuilder.ToString();
                        lbl_tp.FontFamily = labelFont;

                        // The kbtouchpad text also labels the check_tp checkbox.
                        check_tp.Content = strBuilder.ToString();
                        check_tp.FontFamily = labelFont;
                    }
                }
                // 代入*save
                if (System.IO.File.Exists(strPath + "\\qkblang.ini"))
                {

                    // The save text goes to btn_save, which triggers Save_Click.
                    GetPrivateProfileString(strCulture, "save", strKey, strBuilder, iSize, strPath + "\\qkblang.ini");
                    if (strBuilder.ToString() != "null")
                    {
                        btn_save.Content = strBuilder.ToString();
                        btn_save.FontFamily = labelFont;
                    }
                }

                if (System.IO.File.Exists(strPath + "\\qkblang.ini"))
                {
                    GetPrivateProfileString(strCulture, "lightbar", strKey, strBuilder, iSize, strPath + "\\qkblang.ini");
                    if (strBuilder.ToString() != "null")
                    {
                        lbl_lightbar.Content = strBuilder.ToString();
                        lbl_lightbar.FontFamily = labelFont;
                    }
                }
            }
            catch
            {}

        }

        /// <summary>
        /// Scales the design size, treated as laid out for 1920x1080, to the primary screen size in
        /// WPF units. Example: on a screen reported as 1280 wide, fRateWidth = 1920/1280 = 1.5, so
        /// a raw width of 900 becomes 600.
        /// </summary>
        private void FitWindowSize()
        {
            double sw = SystemParameters.PrimaryScreenWidth;
            double sh = SystemParameters.PrimaryScreenHeight;
            // A reported size of 0 would make the ratio infinite and the window size 0.
            float fRateWidth = 1920 / (float)sw; 
            float fRateHeight = 1080 / (float)sh;  

            //Height,Width是window的高度宽度
            this.Width = _dbRawWidth / fRateWidth;
            this.Height = _dbRawHeight / fRateHeight;
            // Set before the window is first shown, so it is centred using the new size.
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.InvalidateVisual();
        }

        /// <summary>
        /// Compares by process name only, so any process with the same executable name counts as
        /// another instance.
        /// </summary>
        private void PrevInstance()
        {
            string processName = Process.GetCurrentProcess().ProcessName;

            // GetUpperBound(0) is the count minus one, so a value above zero means at least one
            // other process with this name is running besides this one.
            // The process ends here, before the constructor goes on to close the other tools and
            // send commands.
            if ((Process.GetProcessesByName(processName).GetUpperBound(0)) > 0)
            {
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// Ends every running process named KbColorPicker or ControlCenter. Each is fetched again
        /// by Id before Kill. If one has already exited or cannot be killed, the exception goes to
        /// the catch, and the rest of both lists is skipped.
        /// </summary>
        private void CloseAP()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName("KbColorPicker");
                foreach (Process p in processes)
                {
                    Process temp = Process.GetProcessById(p.Id);
                    temp.Kill();
                }
                processes = Process.GetProcessesByName("ControlCenter");
                foreach (Process p in processes)
                {
                    Process temp = Process.GetProcessById(p.Id);
                    temp.Kill();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Reads capability bits from WMI82 and SupportTpColor, then the saved type from
        /// userdefine\kbtype. A saved value other than 999 is taken as it stands, without a range
        /// check. With no saved value, the type is derived from the capabilities, and some cases
        /// write default lighting commands. Example: WMI82 = 4194304 (0x400000) with SupportTpColor
        /// = 1 gives colorWtTp and runs SetKbColor. Any exception skips the remaining steps,
        /// including UpdateUi.
        /// </summary>
        private void LoadReg()
        {
            try
            {
                // If the key is missing, GetValue returns null and Convert.ToInt32 gives 0. A
                // non-numeric value throws into the catch.
                int tempWmi = Convert.ToInt32(Microsoft.Win32.Registry.GetValue(HotkeyRegKey, "WMI82", "0"));

                if ((tempWmi & 0x400000) == 0x400000)
                {
                    Support3LedKB = 1;
                }

                if ((tempWmi & 0x40000000) == 0x40000000)
                {
                    SupportWhiteLedKB = 1;
                }

                SupportTpColor = Convert.ToInt16(Microsoft.Win32.Registry.GetValue(HotkeyRegKey, "SupportTpColor", "0"));
                
                // Convert.ToInt16 limits the saved type to -32768..32767. Larger text throws into
                // the catch.
                int tempType = Convert.ToInt16(Microsoft.Win32.Registry.GetValue(UserRegKey, "kbtype", "999"));

                // If Support3LedKB is 1, SupportWhiteLedKB is 0 and SupportTpColor is neither 0
                // nor 1, no branch matches and currentKb stays nodefine.
                if (tempType == (int)kbtype.nodefine)
                {
                    if (Support3LedKB == 0 && SupportWhiteLedKB == 0)
                    { 
                        currentKb = (int)kbtype.normal;
                    }
                    else if (Support3LedKB == 0 && SupportWhiteLedKB == 1)
                    {
                        currentKb = (int)kbtype.white;
                        // Writes the entry "w_arg39^2" through SetWmi.
                        SetWmi(39, 0x02);
                    }
                    else if (Support3LedKB == 1 && SupportWhiteLedKB == 0 && SupportTpColor == 0)
                    {
                        // UpdateUi, called at the end, resets every check image and sets them
                        // again from currentKb.
                        img_check_blue.Source = img_enable.Source;
                        currentKb = (int)kbtype.colorNoTp;
                        SetKbColor();
                    }
                    else if (Support3LedKB == 1 && SupportWhiteLedKB == 0 && SupportTpColor == 1)
                    {
                        img_check_blue.Source = img_enable.Source;
                        img_check_tp.Source = img_enable.Source;
                        currentKb = (int)kbtype.colorWtTp;
                        SetKbColor();
                    }
                    else if (Support3LedKB == 1 && SupportWhiteLedKB == 1)
                    {
                        // With both capabilities present, the type stays undefined, which UpdateUi
                        // draws like the standard choice. Both the color sequence and the
                        // argument-39 command are sent.
                        currentKb = (int)kbtype.nodefine;
                        SetKbColor();
                        SetWmi(39, 0x02);
                    }
                }
                else
                {
                    // Stored by Save_Click as the decimal text of currentKb.
                    currentKb = tempType;                    
                }

                UpdateUi();
            }
            catch
            { }
        }

        /// <summary>
        /// Writes a fixed series of seven or eight argument-103 commands through SetWmiInt64. Each
        /// is followed by a 100 ms pause, so the call blocks the UI thread for about 0.7 to 0.8 s.
        /// The first command is sent only when LEDKB\KbMode is not 1. A missing value counts as 1,
        /// but a missing LEDKB key gives null, which converts to 0 and sends it.
        /// </summary>
        private void SetKbColor()
        {
            int l_kbmode = Convert.ToInt16(Microsoft.Win32.Registry.GetValue(HotkeyRegKey + "\\LEDKB", "KbMode", "1"));
            if (l_kbmode != 1)
                SetWmiInt64(103, 0x10000000);
            // The hex literals above int range are passed as long and written in decimal; for
            // example 0xE0000007 becomes "w_arg103^3758096391".
            SetWmiInt64(103, 0xE0000007);
            SetWmiInt64(103, 0xF0FF0000);
            SetWmiInt64(103, 0xF1FF0000);
            SetWmiInt64(103, 0xF2FF0000);
            SetWmiInt64(103, 0xF3FF0000);
            SetWmiInt64(103, 0xF40000FC);
            SetWmiInt64(103, 0xE007F001);
        }

        /// <summary>
        /// Redraws the selection from currentKb alone. It first greys every label and sets every
        /// check image to disabled, then lights up the ones for the current type and sets the
        /// keyboard background colour. A value outside the enum matches no case, so everything
        /// stays grey and the background is unchanged. The touchpad and lightbar controls are
        /// visible only for the three color types.
        /// </summary>
        private void UpdateUi()
        {
            img_check_normal.Source = img_check_disable.Source;
            img_check_white.Source = img_check_disable.Source;
            img_check_tp.Source = img_check_disable.Source;
            img_check_blue.Source = img_check_disable.Source;
            img_check_lightbar.Source = img_check_disable.Source;

            lbl_normal.Foreground = Brushes.Gray;
            lbl_color.Foreground = Brushes.Gray;
            lbl_tp.Foreground = Brushes.Gray;
            lbl_white.Foreground = Brushes.Gray;
            lbl_lightbar.Foreground = Brushes.Gray;

            switch (currentKb)
            {
                case (int)kbtype.normal:
                    img_check_normal.Source = img_enable.Source;
                    lbl_normal.Foreground = Brushes.White;
                    rec_kb_bg.Fill = Brushes.Black;
                    break;
                case (int)kbtype.white:
                    img_check_white.Source = img_enable.Source;
                    lbl_white.Foreground = Brushes.White;
                    rec_kb_bg.Fill = Brushes.White;
                    break;
                case (int)kbtype.colorNoTp:
                    img_check_blue.Source = img_enable.Source;
                    lbl_color.Foreground = Brushes.White;
                    rec_kb_bg.Fill = Brushes.Blue;
                    break;
                case (int)kbtype.colorWtTp:
                    img_check_blue.Source = img_enable.Source;
                    img_check_tp.Source = img_enable.Source;
                    lbl_color.Foreground = Brushes.White;
                    lbl_tp.Foreground = Brushes.White;

                    rec_kb_bg.Fill = Brushes.Blue;
                    break;
                case (int)kbtype.colorWtLightbar:
                    img_check_blue.Source = img_enable.Source;                    
                    img_check_lightbar.Source = img_enable.Source;
                    lbl_color.Foreground = Brushes.White;
                    lbl_lightbar.Foreground= Brushes.White;

                    rec_kb_bg.Fill = Brushes.Blue;
                    break;
                // Drawn like the standard choice, but the previous background fill is kept.
                case (int)kbtype.nodefine:
                    img_check_normal.Source = img_enable.Source;
                    lbl_normal.Foreground= Brushes.White;                    
                    break;
            }

            // Visibility also depends on the type, so picking the white or standard keyboard hides
            // the touchpad and lightbar options.
            if (currentKb == (int)kbtype.colorNoTp || currentKb == (int)kbtype.colorWtTp ||
                            currentKb == (int)kbtype.colorWtLightbar)
            {
                rect_kb_colortp.Visibility = Visibility.Visible;
                img_check_tp.Visibility = Visibility.Visible;
                lbl_add.Visibility = Visibility.Visible;
                rec_frame_blue_TP.Visibility = Visibility.Visible;
                rect_flag_blue_TP.Visibility = Visibility.Visible;
                lbl_tp.Visibility = Visibility.Visible;
                img_kb_tp.Visibility = Visibility.Visible;
                img_kb_lightbar.Visibility = Visibility.Visible;
                img_check_lightbar.Visibility = Visibility.Visible;
                rect_kb_lightbar.Visibility = Visibility.Visible;
                lbl_lightbar.Visibility = Visibility.Visible;
                rect_flag_blue_lightbar.Visibility = Visibility.Visible;
                rec_frame_blue_lightbar.Visibility = Visibility.Visible;
                img_lightbar.Visibility = Visibility.Visible;
            }
            else
            {
                rect_kb_colortp.Visibility = Visibility.Hidden;
                img_check_tp.Visibility = Visibility.Hidden;
                lbl_add.Visibility = Visibility.Hidden;
                rec_frame_blue_TP.Visibility = Visibility.Hidden;
                rect_flag_blue_TP.Visibility = Visibility.Hidden;
                lbl_tp.Visibility = Visibility.Hidden;
                img_kb_tp.Visibility = Visibility.Hidden;
                // rect_kb_tp is set only in this branch. The color branch leaves its visibility as
                // it is.
                rect_kb_tp.Visibility = Visibility.Hidden;

                img_check_lightbar.Visibility = Visibility.Hidden;
                img_kb_lightbar.Visibility = Visibility.Hidden;
                rect_kb_lightbar.Visibility = Visibility.Hidden;
                lbl_lightbar.Visibility = Visibility.Hidden;
                rect_flag_blue_lightbar.Visibility = Visibility.Hidden;
                rec_frame_blue_lightbar.Visibility = Visibility.Hidden;
                img_lightbar.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Builds "w_arg&lt;arg&gt;^&lt;data&gt;" with both numbers in decimal and writes it as one
        /// entry to inlog. The 100 ms sleep spaces out consecutive entries and blocks the calling
        /// thread. If WriteEntry throws, the exception reaches the caller; when the caller is
        /// LoadReg, it ends in the catch there.
        /// </summary>
        void SetWmiInt64(int arg, long data)
        {
            string wmisetting = ("w_arg" + arg.ToString() + "^" + data.ToString()).ToLower();
            inlog.WriteEntry(wmisetting);
            System.Threading.Thread.Sleep(100);
            return;
        }
        /// <summary>
        /// Same entry format and delay as SetWmiInt64. LoadReg uses it for the argument-39 command.
        /// </summary>
        void SetWmi(int arg, long data)
        {
            string wmisetting = ("w_arg" + arg.ToString() + "^" + data.ToString()).ToLower();
            inlog.WriteEntry(wmisetting);
            System.Threading.Thread.Sleep(100);
            return;
        }

        /// <summary>
        /// Selects full color without extras. Nothing is written until Save_Click.
        /// </summary>
        private void rect_kb_color_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            currentKb = (int)kbtype.colorNoTp;
            UpdateUi();
        }

        /// <summary>
        /// Selects the white keyboard. UpdateUi then hides the touchpad and lightbar options.
        /// </summary>
        private void rect_kb_white_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {            
            currentKb = (int)kbtype.white;
            UpdateUi();
        }

        /// <summary>
        /// Selects the standard keyboard.
        /// </summary>
        private void rect_kb_normal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {            
            currentKb = (int)kbtype.normal;
            UpdateUi();
        }

        /// <summary>
        /// Toggles the touchpad extra: colorNoTp and colorWtTp swap, and colorWtLightbar moves to
        /// colorWtTp, so the touchpad and lightbar are never selected together. From a non-color
        /// type the click leaves currentKb unchanged; these controls are hidden then.
        /// </summary>
        private void rect_kb_colortp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (currentKb == (int)kbtype.colorNoTp)
            {
                currentKb = (int)kbtype.colorWtTp;                
            }
            else if (currentKb == (int)kbtype.colorWtTp)
            {
                currentKb = (int)kbtype.colorNoTp;                
            }
            else if (currentKb == (int)kbtype.colorWtLightbar)
            {
                currentKb = (int)kbtype.colorWtTp;
            }

            UpdateUi();
        }

        /// <summary>
        /// Dragging the background moves the window. DragMove may be called only while the left
        /// button is down, which the Pressed check ensures.
        /// </summary>
        private void img_bg_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.Cursor = Cursors.ScrollAll;
                DragMove();            
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Mirrors the touchpad toggle for the lightbar: either color type moves to
        /// colorWtLightbar, and colorWtLightbar goes back to colorNoTp. This handler runs on button
        /// down, while the other choices use button up.
        /// </summary>
        private void rect_kb_colorlightbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (currentKb == (int)kbtype.colorNoTp)
            {
                currentKb = (int)kbtype.colorWtLightbar;
            }
            else if (currentKb == (int)kbtype.colorWtTp)
            {
                currentKb = (int)kbtype.colorWtLightbar;
            }
            else if (currentKb == (int)kbtype.colorWtLightbar)
            {
                currentKb = (int)kbtype.colorNoTp;
            }
            UpdateUi();
        }

        /// <summary>
        /// Chooses the visible panel and title from registry values, independent of currentKb. A
        /// listed pci_id takes precedence and returns early. Otherwise the WMI122 touchpad bit,
        /// then the white bit, then the 3-LED bit decide, in that order, and the first match
        /// returns.
        /// </summary>
        private void LoadUI()
        {

            string supportValue = "";
            // A missing value defaults to "1", so the checkbox starts checked; LoadReg reads the
            // same missing value as 0. Only the exact text "1" counts as checked.
            supportValue = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportTpColor", "1"));
            if (supportValue == "1")
            {
                check_tp.IsChecked = true;
            }
            else
            {
                check_tp.IsChecked = false;
            }

            // A missing key gives null and thus 0, which matches none of the listed ids.
            int pci_id = Convert.ToInt32(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "pci_id", "0"));
            if (pci_id == 0x0376 || pci_id == 0x7481 || pci_id == 0x7104
                || pci_id == 0x5281 || pci_id == 0x5106)
            {
                canvas_touchpad.Visibility = Visibility.Visible;
                text_title_tp.Visibility = Visibility.Visible;
                text_title.Visibility = Visibility.Hidden;
                check_kbfc.Visibility = Visibility.Hidden;
                // Writes the checkbox state back, so a missing SupportTpColor is stored as "1" on
                // these ids.
                if (check_tp.IsChecked == true)
                {
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportTpColor", "1");
                }
                else
                {
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportTpColor", "0");
                }

                return;
            }          
 

            //* normal
            int tempWmiSupport = 0;
            bool Is3LedKb = false;
            bool IsWhiteKb = false;
            bool IsTouchPadBasic = false;
            
            // Read as text and parsed with TryParse, so a missing or non-numeric value leaves 0
            // and sets no flag, where LoadReg's Convert would throw.
            string tempWmi = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "WMI82", ""));
            Int32.TryParse(tempWmi, out tempWmiSupport);
            if ((tempWmiSupport & 0x400000) == 0x400000)
            {
                Is3LedKb = true;
            }

            if ((tempWmiSupport & 0x40000000) == 0x40000000)
            {
                IsWhiteKb = true;
            }

            // Cleared before reuse. TryParse also sets it to 0 when parsing fails.
            tempWmiSupport = 0;
            tempWmi = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "WMI122", ""));
            Int32.TryParse(tempWmi, out tempWmiSupport);
            if ((tempWmiSupport & 0x800) == 0x800)
            {
                IsTouchPadBasic = true;
            }
            
            // Checked before the keyboard bits, so this bit selects the touchpad panel whatever
            // the keyboard bits are.
            if (IsTouchPadBasic)
            {
                canvas_touchpad.Visibility = Visibility.Visible;
                text_title_tp.Visibility = Visibility.Visible;
                text_title.Visibility = Visibility.Hidden;
                return;
            }
            
            if (IsWhiteKb)
            {
                // Defaults to "1" when missing. kb_click writes this value on each checkbox
                // change.
                supportValue = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportWhiteLedKB", "1"));
                if (supportValue == "1")
                {
                    check_kb.IsChecked = true;
                }
                else
                {
                    check_kb.IsChecked = false;
                }
                canvas_keyboard.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                // Without the touchpad and white bits, the 3-LED bit still selects the touchpad
                // panel. With none of the bits set, no panel is made visible here.
                if (Is3LedKb)
                {
                    canvas_touchpad.Visibility = Visibility.Visible;
                    text_title_tp.Visibility = Visibility.Visible;
                    text_title.Visibility = Visibility.Hidden;
                    return;
                }       
            }
        }

        /// <summary>
        /// Stores the chosen type as "kbtype" under the userdefine key, where LoadReg reads it.
        /// Writes to outlog, not inlog, then waits 150 ms before Environment.Exit ends the process
        /// without the normal window-closing sequence.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // currentKb may be 999 (nodefine). In that case LoadReg derives the type from the
            // capabilities again on the next start.
            Microsoft.Win32.Registry.SetValue(UserRegKey, "kbtype", currentKb.ToString());
            outlog.WriteEntry("Arg777^0");
            System.Threading.Thread.Sleep(150);
            Environment.Exit(0);
        }

        /// <summary>
        /// Writes SupportTpColor on each click, independent of Save_Click. LoadReg reads it on the
        /// next start.
        /// </summary>
        private void tp_click(object sender, RoutedEventArgs e)
        {
            if (check_tp.IsChecked == true)
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportTpColor", "1");
            }
            else
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportTpColor", "0");
            }
        }

        /// <summary>
        /// LoadUI reads this value back to set check_kb. LoadReg takes the white capability from
        /// WMI82 instead.
        /// </summary>
        private void kb_click(object sender, RoutedEventArgs e)
        {
            if (check_kb.IsChecked == true)
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportWhiteLedKB", "1");
            }
            else
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportWhiteLedKB", "0");
            }
        }

        /// <summary>
        /// Unchecking also clears SupportTpColor and hides check_tp, so the touchpad option cannot
        /// stay on without this one. Checking shows check_tp but leaves its state as it is.
        /// </summary>
        private void kbfc_click(object sender, RoutedEventArgs e)
        {
            if (check_kbfc.IsChecked == true)
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "Support3LedKB", "1");
                check_tp.Visibility = Visibility.Visible;
            }
            else
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "Support3LedKB", "0");
                check_tp.IsChecked = false;
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "SupportTpColor", "0");
                check_tp.Visibility = Visibility.Hidden;
            }
        }


    }
}
