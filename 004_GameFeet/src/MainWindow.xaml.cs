/*
 * Runs the main window of a key-assignment and keyboard-lighting tool: it keeps a list of profiles
 * in profile.xml under the user's Documents\ComboKey folder, shows a macro page and, when the
 * hardware supports it, a keyboard color page in a frame, and pushes the selected profile to a
 * driver object. The list box profile_box and the list _profileInfo are kept index-parallel, and
 * iNowIndex marks the entry the pages currently show. Before any switch, the page contents are
 * saved into that entry; the driver filters are then rebuilt by SetKbData and the pages are
 * refilled by LoadProfile. Messages from another process arrive as entries in the "OutLog" event
 * log and are handled on the UI thread, and the window writes its own status entries to the same
 * log.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Diagnostics;
using System.Windows.Media;
using GameFeet;
using GameFeet.CustomControl;
using System.Windows.Media.Imaging;
using CPU_DRAM_OC;


namespace GameFeet
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created only in CheckKbColorSupport when the lighting feature is reported, so it stays
        /// null otherwise; the lighting handlers that use it are wired up only in that case.
        /// </summary>
        private DataCenter.Set2KbColor setcolor;
        /// <summary>
        /// Driver-side filter object: every keyboard and mouse enable, disable and key assignment
        /// in this window goes through it.
        /// </summary>
        private DataCenter.Set2Driver setkb = new DataCenter.Set2Driver();

        private DevicePage.Page_Macro pageMacro;
        /// <summary>
        /// Like setcolor, this page exists only when the lighting feature is supported, which is
        /// why most uses are guarded by Support3LedKB.
        /// </summary>
        private DevicePage.KbColorPicker pageKbcolor;

        /// <summary>
        /// Index-parallel to profile_box.Items: entry i holds the data shown by list item i, so
        /// code indexes both with the same SelectedIndex or iNowIndex.
        /// </summary>
        private List<ProfileInfo> _profileInfo;
        /// <summary>
        /// Set while the macro page has locked the window; it blocks the profile buttons,
        /// double-click editing, save and clean.
        /// </summary>
        private bool IsLock;
        /// <summary>
        /// Index of the profile whose data the pages currently show; SaveCurrentProfile writes into
        /// this entry, so it must be updated only after the old contents are saved.
        /// </summary>
        private int iNowIndex;
        /// <summary>
        /// When true, profile_box_SelectionChanged returns at once, so selection changes made by
        /// code do not trigger a save and reload.
        /// </summary>
        private bool IsLockSelected = false;
        private bool bMouseExist;
        private int iMouseBtnCount;
        private LoadingWindow loadingW = new LoadingWindow();
        /// <summary>
        /// Window size from the XAML, captured before FitWindowSize scales it so the scaling always
        /// starts from the design size.
        /// </summary>
        private double _dbRawWidth;
        private double _dbRawHeight;

        /// <summary>
        /// Which view the frame shows: 0 the macro tab, 1 the static tab of the macro page, 2 the
        /// keyboard color page, as set by page_TabSelectedEvent.
        /// </summary>
        private int iCurrentPage = 0;
        /// <summary>
        /// Only the file name at first; the constructor prefixes it with the Documents\ComboKey
        /// folder path.
        /// </summary>
        private string xmlFileName = "profile.xml";

        bool Support3LedKB;

        /// <summary>
        /// One-shot flag read and cleared by SaveCurrentProfile; when set, that save skips forcing
        /// the keyboard on.
        /// </summary>
        bool bHotkeyEvent = false;
        
        /// <summary>
        /// UI strings with built-in defaults; LoadLanguage replaces each one only when the ini file
        /// gives a value for its key.
        /// </summary>
        private string _strTips4MainWindows = "";
        private string _strProfileLimitNotice = "";
        private string _strTips4ProfileEdit = "";
        private string _strBackNotice = "";
        private string _strCleanNotice = "";
        private string _strTips4Back = "";
        private string _strTips4Save = "";
        private string _strTips4CleanAll = "";
        private string _strTips4Profile = "";
        private string _strProfile = "Profile";
        private string _strComboKeys = "Flexikey®";

        /// <summary>
        /// Event log used both ways: the window writes status entries to it and listens for entries
        /// written by another process.
        /// </summary>
        System.Diagnostics.EventLog outlog = new System.Diagnostics.EventLog();

        public MainWindow()
        {
            // The loading window is shown before any setup work and closed in
            // Window_ContentRendered once the main window has drawn.
            loadingW.Show();
            InitializeComponent();

            // Personal resolves to the user's Documents folder, so profiles are kept per user in
            // Documents\ComboKey.
            String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ComboKey";
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            xmlFileName = folderPath + @"\" + xmlFileName;

            // The macro page must exist before CheckKbColorSupport, which calls into it to show or
            // hide the color tab.
            pageMacro = new DevicePage.Page_Macro();
            _profileInfo = new List<ProfileInfo>();

            CheckKbColorSupport();

            // Language strings are loaded before the profiles so that a default profile created
            // below gets the translated name prefix.
            LoadLanguage();

            // With no usable profile file, one default profile is created and both devices are
            // cleaned and disabled at the driver.
            if (!LoadXml(xmlFileName, false))
            {
                AddProfile();   // Add default profile
                setkb.SetKbCleanFilter();
                setkb.SetKbDisableFilter();
                setkb.SetMouseCleanFilter();
                setkb.SetMouseDisableFilter();
            }
            else
            {
                // The enable flags in the registry override the stored flags of the selected
                // profile, so the state set outside this window wins at startup.
                String KbEnable = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "KbEnable", "0"));
                String MouseEnable = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "MouseEnable", "0"));

                // Finds the first profile flagged as selected; when none is flagged, the registry
                // flags are not applied.
                int selectedIndex = _profileInfo.FindIndex(delegate (ProfileInfo _data)
                {
                    return _data.IsSelected.Equals(true);
                }
                );

                if(selectedIndex != -1)
                {
                    if(KbEnable == "1")
                    {
                        _profileInfo[selectedIndex].IsKbEnable = true;
                    }
                    else
                    {
                        _profileInfo[selectedIndex].IsKbEnable = false;
                    }

                    if(MouseEnable == "1")
                    {
                        _profileInfo[selectedIndex].IsMouseEnable = true;
                    }
                    else
                    {
                        _profileInfo[selectedIndex].IsMouseEnable = false;
                    }
                }

                // Rebuilds the list from the loaded data, fills the pages from the selected
                // profile, and then pushes that profile to the driver.
                UpdateUiAfterLoadFile();


                SetKbData();
            }


            if (Support3LedKB == true)
            {
                pageKbcolor.LoadColor();
            }
            // Selection changes made by the loading steps above run while this handler is detached
            // or not yet attached, so they cause no save.
            profile_box.SelectionChanged += new SelectionChangedEventHandler(profile_box_SelectionChanged);

            DefineMacroEvent();

            string hotkey = "";
            try
            {
                // A hotkey flag of "1" opens the color page first; the flag is reset to "0" so the
                // next start opens the macro page again.
                hotkey = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "OnKbColor", "").ToString();
            }
            catch
            {
                hotkey = "";
            }

            if (hotkey == "1" && Support3LedKB == true)
            {
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "OnKbColor", "0");
                myFrame.NavigationService.Navigate(pageKbcolor);
                iCurrentPage = 2;
            }
            else
            {
                myFrame.NavigationService.Navigate(pageMacro);
                iCurrentPage = 0;
            }

            // The design size is captured here, after InitializeComponent and before any scaling.
            _dbRawWidth = this.Width;
            _dbRawHeight = this.Height;
            FitWindowSize();

            pageMacro.Tips = _strTips4MainWindows;

            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log = "OutLog";
            // The listener is attached only when the log already exists; without it, no outside
            // messages are received and the status writes below are skipped as well.
            if (EventLog.Exists(outlog.Log))
            {
                outlog.EnableRaisingEvents = true;
                outlog.EntryWritten += new EntryWrittenEventHandler(outlog_EntryWritten);
            }
        }

        /// <summary>
        /// The event is raised off the UI thread, so the message text is copied and handed to
        /// CheckLog through the dispatcher.
        /// </summary>
        private void outlog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            string log = e.Entry.Message;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                CheckLog(log);
            }));
        }

        // 0:off
        // 1:on
        public void UpdateTrayIcon(int status)
        {
            // Written to the same log this window listens to, so its own EntryWritten handler also
            // receives this entry; CheckLog ignores it because only "Arg001" entries are handled.
            if (EventLog.Exists(outlog.Log))
            {
                outlog.WriteEntry("Arg997^" + status);
            }
        }

        public void UpdateKbColor()
        {
            // Same log as UpdateTrayIcon; the entry text is fixed and carries no profile data.
            if (EventLog.Exists(outlog.Log))
            {
                outlog.WriteEntry("Arg888^103");
            }
        }

        /// <summary>
        /// Expects "name^value" with exactly one separator; any other shape, or an unknown pair, is
        /// ignored.
        /// </summary>
        private void CheckLog(string log)
        {
            string[] sa = log.Split('^');
            if (sa.Length == 2)
            {
                if (sa[0] == "Arg001" && sa[1] == "123")
                {
                    // After a 300 ms pause the two registry flags are read; if either is "1" the
                    // status is 1, otherwise 0. Both branches below pass that same status on.
                    Thread.Sleep(300);

                    String KbEnable = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "KbEnable", "0"));
                    String MouseEnable = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "MouseEnable", "0"));

                    int iStatus = 0;
                    if (KbEnable == "1" || MouseEnable == "1")
                    {
                        iStatus = 1;
                    }
                    else
                    {
                        iStatus = 0;
                    }
                    
                    if (sa[1] == "1")
                    {
                        wmi_FilterCtrlEvent(iStatus);
                    }
                    else
                    {
                        wmi_FilterCtrlEvent(iStatus);
                    }
                }
                else if (sa[0] == "Arg001" && sa[1] == "129")
                {
                    Console.WriteLine("129");
                    wmi_BrightnessDown();
                }
                else if (sa[0] == "Arg001" && sa[1] == "130")
                {
                    Console.WriteLine("130");
                    wmi_BrightnessUp();
                }
            }
        }
        private void wmi_BrightnessDown()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                pageKbcolor?.BrightnessDownFromHotkey();
            }));
        }
        private void wmi_BrightnessUp()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                pageKbcolor?.BrightnessUpFromHotkey();
            }));
        }



        /// <summary>
        /// Runs once during construction. When lighting is reported, it creates the color page and
        /// setcolor, copies the same three sub-feature flags into both, and wires the page's events
        /// to handlers in this window.
        /// </summary>
        private void CheckKbColorSupport()
        {
            Support3LedKB = DataCenter.UiStringTable.GetSupport3LedKB();

            if (Support3LedKB == false)
            {
                pageMacro.DisableKbColorTag();
            }
            else
            {
                pageMacro.SetupKbColorTag(Support3LedKB);
                pageKbcolor = new DevicePage.KbColorPicker();

                setcolor = new DataCenter.Set2KbColor();

                pageKbcolor.IsSupportTp = DataCenter.UiStringTable.GetSupportTpColor();
                pageKbcolor.IsSupportLightbar = DataCenter.UiStringTable.GetSupportLightbar();
                pageKbcolor.IsSupportACover = DataCenter.UiStringTable.GetSupportLogoColor();

                setcolor._SupportTp = DataCenter.UiStringTable.GetSupportTpColor();
                setcolor._SupportLightbar = DataCenter.UiStringTable.GetSupportLightbar();
                setcolor._SupportLogo = DataCenter.UiStringTable.GetSupportLogoColor();

                pageKbcolor.SetColorEvent += new DevicePage.KbColorPicker.SetKbColorHandler(pageKbcolor_SetColorEvent);
                pageKbcolor.SetBrightnessEvent += new DevicePage.KbColorPicker.SetKbBrightnessHandler(pageKbcolor_SetBrightnessEvent);
                pageKbcolor.SetModeEvent += new DevicePage.KbColorPicker.SetKbModeHandler(pageKbcolor_SetModeEvent);
                pageKbcolor.TabSelectedEvent += new DevicePage.KbColorPicker.TabSelectedHandler(page_TabSelectedEvent);

                // The color page shares the macro page's drag and save-marker handlers, so both
                // pages can move the window and mark unsaved changes the same way.
                pageKbcolor.NotifyDragMoveEvent += new DevicePage.KbColorPicker.NotifyDragMoveHandler(pageMacro_NotifyDragMoveEvent);
                pageKbcolor.SetAutoLBEvent += new DevicePage.KbColorPicker.SetAutoLBHandler(pageKbcolor_SetAutoLBEvent);
                pageKbcolor.DisableModeEvent += new DevicePage.KbColorPicker.DisableModeHandler(pageKbcolor_DisableModeEvent);
                pageKbcolor.KbOnOffEvent += new DevicePage.KbColorPicker.KbOnOffHandler(pageKbcolor_KbOnOffEvent);
                pageKbcolor.NotifySaveEvent += new DevicePage.KbColorPicker.NotifySaveHandler(NotifySaveEvent);
            }
        }

        /// <summary>
        /// Attached after loading so that the macro page's events only reach this window once the
        /// profile data and pages are in place.
        /// </summary>
        private void DefineMacroEvent()
        {
            pageMacro.LockSelectionEvent += new DevicePage.Page_Macro.LockSelectionHandler(pageMacro_LockSelectionEvent);
            pageMacro.NotifyDragMoveEvent += new DevicePage.Page_Macro.NotifyDragMoveHandler(pageMacro_NotifyDragMoveEvent);
            pageMacro.NotifySaveEvent += new DevicePage.Page_Macro.NotifySaveHandler(NotifySaveEvent);
            pageMacro.DeviceEnableEvent += new DevicePage.Page_Macro.DeviceEnableHandler(pageMacro_DeviceEnableEvent);
            pageMacro.TabSelectedEvent += new DevicePage.Page_Macro.TabSelectedHandler(page_TabSelectedEvent);
            pageMacro.Lock4StaEvent += new DevicePage.Page_Macro.Lock4StaHandler(pageMacro_Lock4StaEvent);
        }

        private void pageKbcolor_SetModeEvent(int mode)
        {
            setcolor.SetKbMode(mode);
        }

        /// <summary>
        /// A part whose LED is off is switched on before its color is sent, so the new color is
        /// visible. ALL and LOGO go through SetColorAll; every other part goes through SetColor.
        /// </summary>
        private void pageKbcolor_SetColorEvent(int r, int g, int b, DataCenter.KeyGlobal.KbColorPart part)
        {
            if (setcolor.Get_LEDKB_Part_Status(part) == false)
            {
                setcolor.Notice_KbPartLedOn(part);//turn on led
            }

            if (part == DataCenter.KeyGlobal.KbColorPart.ALL || part == DataCenter.KeyGlobal.KbColorPart.LOGO)
            {
                setcolor.SetColorAll(r, g, b, part);
            }
            else
            {
                setcolor.SetColor(r, g, b, part);
            }
        }

        private void pageKbcolor_SetBrightnessEvent(int value)
        {
            setcolor.SetKbBrightness(value);
        }

        /// <summary>
        /// An unchanged existence state is ignored, so a new button count is stored only when the
        /// mouse appears or disappears.
        /// </summary>
        private void wmi_MouseDeviceEvent(bool bExist, int btnCount)
        {
            if (bMouseExist == bExist)
                return;

            bMouseExist = bExist;
            iMouseBtnCount = btnCount;
        }

        /// <summary>
        /// Handshake through the registry: "Checked" is reset to 0, eMouse.exe is started, and the
        /// loop polls every 100 ms until that value reads 1, counting polls in time.
        /// </summary>
        private void CheckMouseDevice()
        {
            int time = 0;

            Registry.SetValue(@"HKEY_CURRENT_USER\Software\ComboKey", "Checked", 0, RegistryValueKind.DWord);

            Process process = new Process();
            process.StartInfo.FileName = "eMouse.exe";
            process.StartInfo.CreateNoWindow = false;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            process.Close();

            int n = 0;
            while (n != 1)
            {
                Thread.Sleep(100);
                n = Convert.ToInt16(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "Checked", 0));
                time++;
            }

            // A value of "0" leaves bMouseExist as it was, and the result is copied into the
            // driver object either way.
            String sMouseValue = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "IsHidMouseExist", "0"));

            if (sMouseValue != "0")
            {
                bMouseExist = true;
            }
            setkb.IsHidMouseExist = bMouseExist;

            sMouseValue = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "MouseBtnCount", "0"));
            // A count of "0" leaves iMouseBtnCount unchanged.
            if(sMouseValue != "0")
            {
                iMouseBtnCount = Convert.ToInt16(sMouseValue);
            }
        }

        /// <summary>
        /// Reads combokeys.ini next to the executable; if it is missing, every string keeps its
        /// default. Any exception ends loading early and keeps whatever was set up to that point.
        /// </summary>
        private void LoadLanguage()
        {
            string path = DataCenter.UiStringTable.GetLanguage();

            try
            {
                string _Path = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                string _ConfigPath = _Path + "\\combokeys.ini";
                if (!System.IO.File.Exists(_ConfigPath))
                {
                    return;
                }
                FontFamily _globalFont = new FontFamily("Calibri");
                string Lbl = "";

                // A result of the text "null" marks a key the ini does not provide, and the
                // default is kept.
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "Tips4MainWindows");
                if (Lbl != "null")
                {
                    _strTips4MainWindows = Lbl;
                }
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "ProfileLimitNotice");
                if (Lbl != "null")
                {
                    _strProfileLimitNotice = Lbl;
                }
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "Tips4ProfileEdit");
                if (Lbl != "null")
                {
                    _strTips4ProfileEdit = Lbl;
                }                
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "BackNotice");
                if (Lbl != "null")
                {
                    _strBackNotice = Lbl;
                }
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "CleanNotice");
                if (Lbl != "null")
                {
                    _strCleanNotice = Lbl;
                }
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "Tips4Back");
                if (Lbl != "null")
                {
                    _strTips4Back = Lbl;
                }
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "Tips4Save");
                if (Lbl != "null")
                {
                    _strTips4Save = Lbl;
                }
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "Tips4CleanAll");
                if (Lbl != "null")
                {
                    _strTips4CleanAll = Lbl;
                }
                Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "Tips4Profile");
                if (Lbl != "null")
                {
                    _strTips4Profile = Lbl;
                }

                // For language codes containing "en-", the four buttons get fixed English text and
                // the labels keep their XAML text. For any other language, labels, buttons, the
                // profile prefix and the window title come from the ini, with labels switched to
                // Calibri.
                if (path.Contains("en-"))
                {
                    btn_delete.SetupString = "DELETE";
                    btn_add.SetupString = "ADD";
                    btn_import.SetupString = "IMPORT";
                    btn_export.SetupString = "EXPORT";
                }
                else
                {
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "add");                    
                    if (Lbl != "null")
                    {
                        lbl_add.Content = Lbl;
                        lbl_add.FontFamily = _globalFont; 
                    }
                    if (Lbl != "null")
                    {
                        btn_add.SetupString = Lbl;
                    }
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "delete");
                    if (Lbl != "null")
                    {
                        lbl_del.Content = Lbl;
                        lbl_del.FontFamily = _globalFont;
                    }
                    if (Lbl != "null")
                    {
                        btn_delete.SetupString = Lbl;
                    }
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "export");
                    if (Lbl != "null")
                    {
                        lbl_export.Content = Lbl;
                        lbl_export.FontFamily = _globalFont;
                    }
                    if (Lbl != "null")
                    {
                        btn_export.SetupString = Lbl;
                    }
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "import");
                    if (Lbl != "null")
                    {
                        lbl_import.Content = Lbl;
                        lbl_import.FontFamily = _globalFont;
                    }
                    if (Lbl != "null")
                    {
                        btn_import.SetupString = Lbl;
                    }
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "save");
                    if (Lbl != "null")
                    {
                        lbl_save.Content = Lbl;
                        lbl_save.FontFamily = _globalFont;
                    }
                    
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "quit");
                    if (Lbl != "null")
                    {
                        lbl_back.Content = Lbl;
                        lbl_back.FontFamily = _globalFont;
                    }
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "reset");
                    if (Lbl != "null")
                    {
                        lbl_clean.Content = Lbl;
                        lbl_clean.FontFamily = _globalFont;
                    }
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "profile");
                    if (Lbl != "null")
                    {
                        _strProfile = Lbl;
                    }
                    Lbl = DataCenter.UiStringTable.UpdateLbl(_ConfigPath, "combokeys");
                    if (Lbl != "null")
                    {
                        _strComboKeys = Lbl;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Status 1 turns both keyboard and mouse on and anything else turns both off; bHotkeyEvent
        /// stops the save from forcing the keyboard back on, then the new state is saved with a
        /// notice and pushed to the driver.
        /// </summary>
        private void wmi_FilterCtrlEvent(int status)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool bStatus = false;
                if (status == 1)
                {
                    bStatus = true;
                }

                pageMacro.IsKbEnable = bStatus;
                pageMacro.IsMouseEnable = bStatus;

                bHotkeyEvent = true;
                SaveCurrentProfile((ProfileItem)profile_box.SelectedItem, xmlFileName, true);
                SetKbData();
            }));
        }

        /// <summary>
        /// Scales the design size by the primary screen size. For a 1920×1080 screen, xScale =
        /// 3223/1920×1.2 ≈ 2.014 and yScale = 2006/1080×1.1 ≈ 2.043, so a design width of 1000
        /// becomes about 496.
        /// </summary>
        private void FitWindowSize()
        {
            double ScreenWidth = SystemParameters.PrimaryScreenWidth;
            double ScreenHeight = SystemParameters.PrimaryScreenHeight;

            double TotalWidth = 3223;
            double TotalHeight = 2006;
            double xScale = ((TotalWidth / ScreenWidth) * 1.2);
            double yScale = ((TotalHeight / ScreenHeight) * 1.1);

            this.Width = _dbRawWidth / xScale;
            this.Height = _dbRawHeight / yScale;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InvalidateVisual();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Black save text means nothing is unsaved; NotifySaveEvent turns it white.
            lbl_save.Foreground = Brushes.Black;
            Check_Logo_Exist();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            loadingW.Close();            
        }

        /// <summary>
        /// UpdateProfileListBox sets the selection and iNowIndex from the IsSelected flags;
        /// LoadProfile then fills the pages from that selection.
        /// </summary>
        private void UpdateUiAfterLoadFile()
        {
            UpdateProfileListBox();
            LoadProfile(profile_box.SelectedIndex);
            profile_box.ScrollIntoView(profile_box.SelectedItem);
        }

        private void AddProfile()
        {
            Console.WriteLine("add");
            // Adding is refused once the list holds more than 12 items, so this path stops at 13
            // profiles.
            if(profile_box.Items.Count > 12)
            {
                MessageBox.Show(_strProfileLimitNotice,
                    _strComboKeys,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation
                );
                return;
            }

            // Both the lock flag and the detached handler keep the selection changes below from
            // running the save-and-reload handler.
            IsLockSelected = true;
            profile_box.SelectionChanged -= new SelectionChangedEventHandler(profile_box_SelectionChanged);

            // The profile being left is unflagged and saved, with a notice, before the new one is
            // added.
            if (profile_box.Items.Count != 0)
            {
                _profileInfo[iNowIndex].IsSelected = false;
                SaveCurrentProfile((ProfileItem)profile_box.Items[iNowIndex], xmlFileName,true);
            }
            
            ProfileItem CurrentItem = new ProfileItem(true);
            // Named from the prefix and the count before adding: with two profiles present, the
            // new one is "Profile2" under the default prefix.
            CurrentItem.myName.Text = _strProfile + profile_box.Items.Count.ToString();
            profile_box.Items.Add(CurrentItem);
            
            // SelectedIndex still points at the old item here, so it is unmarked and the pages are
            // cleared; the new profile therefore starts empty.
            if (profile_box.Items.Count >= 2)
            {
                ((ProfileItem)profile_box.Items[profile_box.SelectedIndex]).IsSelect = false;
                pageMacro.ResetUi();
                if(Support3LedKB == true)
                {
                    pageKbcolor.Reset();
                }
            }

            ProfileInfo info = new ProfileInfo();
            info.ProfileName = CurrentItem.myName.Text;
            info.ProfileIconPath = "";
            info.IsSelected = true;
            // Added before the selection moves, so SaveCurrentProfile takes its update branch and
            // writes the cleared page contents into this new entry at iNowIndex.
            _profileInfo.Add(info);

            profile_box.SelectedIndex = profile_box.Items.Count - 1;
            iNowIndex = profile_box.SelectedIndex;
            SaveCurrentProfile((ProfileItem)profile_box.Items[iNowIndex], xmlFileName,false);

            // Four or more items is the point at which the down arrow is shown as active.
            if (profile_box.Items.Count >= 4)
            {
                btn_arrowdown.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/MainImg/btn_arrowdown_mouseover.png", UriKind.RelativeOrAbsolute));
            }

            SetKbData();
            profile_box.ScrollIntoView(profile_box.SelectedItem);
            profile_box.SelectionChanged += new SelectionChangedEventHandler(profile_box_SelectionChanged);
            IsLockSelected = false;
        }

        private void DeleteProfile()
        {
            // The last remaining profile cannot be deleted.
            if (profile_box.Items.Count == 1)
            {
                return;
            }

            IsLockSelected = true;
            profile_box.SelectionChanged -= new SelectionChangedEventHandler(profile_box_SelectionChanged);
            // Removes the selected entry and flags the first remaining one as selected, so
            // rebuilding the list selects it and sets iNowIndex to it; the driver and pages then
            // follow that profile.
            _profileInfo.RemoveAt(profile_box.SelectedIndex);
            _profileInfo[0].IsSelected = true;

            UpdateProfileListBox();
            SetKbData();

            LoadProfile(iNowIndex);
            profile_box.SelectionChanged += new SelectionChangedEventHandler(profile_box_SelectionChanged);
            IsLockSelected = false;
        }

        /// <summary>
        /// The selection stays locked for the whole import. On success the loaded list replaces the
        /// current one, the UI and driver follow it, and it is also written to the application's
        /// own profile.xml; on failure the current profiles stay untouched.
        /// </summary>
        private void ImportProfile()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Title = "Import profile";
            dlg.Filter = "XML Files (*.xml)|*.xml";
            if (dlg.ShowDialog() == true)
            {
                IsLockSelected = true;
                if (LoadXml(dlg.FileName, true))
                {
                    profile_box.SelectionChanged -= new SelectionChangedEventHandler(profile_box_SelectionChanged);
                    UpdateUiAfterLoadFile();

                    SetKbData();
                    if (Support3LedKB == true)
                    {
                        pageKbcolor.LoadColor();
                    }
                    profile_box.SelectionChanged += new SelectionChangedEventHandler(profile_box_SelectionChanged);
                    XmlRW.Save2Xml(_profileInfo, xmlFileName);
                }
                else
                {
                    MessageBox.Show("The format is not correct in this profile!", "Load fail", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                IsLockSelected = false;
            }
        }

        /// <summary>
        /// Saves the current page into the data first; SaveCurrentProfile then writes the whole
        /// profile list, not only the selected profile, to the chosen file.
        /// </summary>
        private void ExportProfile()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Title = "Import profile";
            dlg.Filter = "XML Files (*.xml)|*.xml";

            if (dlg.ShowDialog() == true)
            {
                if(dlg.FileName != "")
                {
                    SaveCurrentProfile((ProfileItem)profile_box.SelectedItem, dlg.FileName,true);
                }
            }
        }

        /// <summary>
        /// Saves with a notice, pushes the result to the driver, and turns the save text black to
        /// clear the unsaved marker.
        /// </summary>
        private void Save()
        {
            SaveCurrentProfile((ProfileItem)profile_box.SelectedItem, xmlFileName,true);
            SetKbData();
            lbl_save.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Fills the color page from the selected profile's stored color data.
        /// </summary>
        private void SetKbColor()
        {
            pageKbcolor.LoadUi(_profileInfo[profile_box.SelectedIndex].kbColorData);
        }

        /// <summary>
        /// Every call starts from cleaned filters. If both devices are off, both are disabled and
        /// the tray status is 0. Otherwise each device is enabled or disabled on its own flag, the
        /// status is 1, and after a 300 ms pause the profile's keys are sent one by one.
        /// </summary>
        private void SetKbData()
        {
            setkb.SetKbCleanFilter();
            setkb.SetMouseCleanFilter();

            bool bKbEnable = _profileInfo[profile_box.SelectedIndex].IsKbEnable;
            bool bMouseEnable = _profileInfo[profile_box.SelectedIndex].IsMouseEnable;

            if (!bKbEnable && !bMouseEnable)
            {
                setkb.SetKbDisableFilter();
                setkb.SetMouseDisableFilter();
                UpdateTrayIcon(0);
                return;
            }

            if (bKbEnable)
            {
                setkb.SetKbEnableFilter();
            }
            else
            {
                setkb.SetKbDisableFilter();
            }

            if (bMouseEnable)
            {
                setkb.SetMouseEnableFilter();
            }
            else
            {
                setkb.SetMouseDisableFilter();
            }
            UpdateTrayIcon(1);

            Thread.Sleep(300);

            // Only Macro, App, TextMacro and Disable entries are sent; entries of any other action
            // type are skipped.
            foreach (DataCenter.KeyInfo info in _profileInfo[profile_box.SelectedIndex].profileData)
            {
                if (info.ActionType == DataCenter.KeyGlobal.KeyActionType.Macro)
                {
                    setkb.SetMacroKey(info);
                }
                else if (info.ActionType == DataCenter.KeyGlobal.KeyActionType.App)
                {
                    setkb.SetLaunchApp(info);
                }
                else if (info.ActionType == DataCenter.KeyGlobal.KeyActionType.TextMacro)
                {
                    setkb.SetTextMacro(info);
                }
                else if (info.ActionType == DataCenter.KeyGlobal.KeyActionType.Disable)
                {
                    setkb.SetKeyDisable(info);
                }
            }
        }

        /// <summary>
        /// Always writes the full _profileInfo list, whichever profile is selected.
        /// </summary>
        private void Save2Xml(string filename)
        {
            XmlRW.Save2Xml(_profileInfo, filename);
        }

        private bool LoadXml(string fileName, bool LoadBrightness)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            // Returns false for a missing file, a parse failure and an empty profile list alike.
            // The caller creates a default profile in each case. The current profiles are
            // replaced only by a file that loads with at least one profile.
            List<ProfileInfo> loaded;
            if (!XmlRW.LoadXml(fileName, LoadBrightness, out loaded))
            {
                return false;
            }

            if (loaded.Count == 0)
            {
                return false;
            }

            _profileInfo = loaded;
            return true;
        }

        private void SaveCurrentProfile(ProfileItem selectedItem, string filename, bool bSaveNotify)
        {
            

            // When the list box holds one more item than the data list, the selected item has no
            // entry yet, so one is appended; selectedItem is read only in that case.
            if (profile_box.SelectedIndex == _profileInfo.Count)
            {
                ProfileInfo info = new ProfileInfo();
                info.ProfileName = selectedItem.ItemName;
                info.ProfileIndex = profile_box.SelectedIndex;
                iNowIndex = profile_box.SelectedIndex;
                info.profileData = pageMacro.Save();
                if(Support3LedKB == true)
                {
                    info.kbColorData = pageKbcolor.Save();
                }
                info.CurrentDevice = pageMacro.CurrentDevicePage;
                info.IsKbEnable = pageMacro.IsKbEnable;
                info.IsMouseEnable = pageMacro.IsMouseEnable;
                _profileInfo.Add(info);
            }
            else
            {
                _profileInfo[iNowIndex].profileData = pageMacro.Save();
                if (Support3LedKB == true)
                {
                    _profileInfo[iNowIndex].kbColorData = pageKbcolor.Save();
                }
                _profileInfo[iNowIndex].ProfileIndex = profile_box.SelectedIndex;
                _profileInfo[iNowIndex].CurrentDevice = pageMacro.CurrentDevicePage;
                _profileInfo[iNowIndex].IsKbEnable = pageMacro.IsKbEnable;
                _profileInfo[iNowIndex].IsMouseEnable = pageMacro.IsMouseEnable;
            }

            // re-assign event id
            int iAppEventId = 256;
            // App entries get consecutive ids starting at 256 across all profiles in list order:
            // two App keys in profile 0 get 256 and 257, and one in profile 1 gets 258. Ids
            // therefore change whenever App keys are added or removed earlier in the list.
            for (int i = 0; i < _profileInfo.Count; i++)
            {
                for (int j = 0; j < _profileInfo[i].profileData.Count; j++)
                {
                    if (_profileInfo[i].profileData[j].ActionType == DataCenter.KeyGlobal.KeyActionType.App)
                    {
                        _profileInfo[i].profileData[j].AppEventId = iAppEventId;
                        iAppEventId++;
                    }
                }
            }
            // Saving while on the static tab with the keyboard off turns the keyboard on and
            // updates the macro page, unless the save came from a hotkey or the clean button.
            if (bHotkeyEvent == false && iCurrentPage == 1 && _profileInfo[iNowIndex].IsKbEnable == false)
            {
                _profileInfo[iNowIndex].IsKbEnable = true;
                pageMacro.UpdateDeviceAndNotify((int)DataCenter.KeyGlobal.DeviceType.Keyboard, _profileInfo[iNowIndex].IsKbEnable, _profileInfo[iNowIndex].IsMouseEnable);
            }
            bHotkeyEvent = false;
            // Writes to the given file, which is profile.xml for normal saves and the chosen file
            // for exports.
            Save2Xml(filename);
            if (bSaveNotify)
            {
                SaveNotice saveNotif = new SaveNotice();
                saveNotif.Show();
            }
        }

        /// <summary>
        /// An index past the end only clears the pages. Exceptions, such as one from an index of
        /// -1, are written to the console and leave the pages as far as they got.
        /// </summary>
        private void LoadProfile(int index)
        {
            try
            {
                if (index >= _profileInfo.Count)
                {
                    pageMacro.ResetUi();
                    if (Support3LedKB == true)
                    {
                        pageKbcolor.Reset();
                    }
                    return;
                }

                pageMacro.ResetUi();
                // The device flags are applied before the key data is loaded into the page.
                pageMacro.UpdateDeviceAndNotify((int)DataCenter.KeyGlobal.DeviceType.Keyboard, _profileInfo[index].IsKbEnable, _profileInfo[index].IsMouseEnable);
                pageMacro.LoadUi(_profileInfo[index].profileData);

                if (Support3LedKB == true)
                {
                    pageKbcolor.LoadUi(_profileInfo[index].kbColorData);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Rebuilds all items from the data. When several entries are flagged as selected, the last
        /// one wins, because each match overwrites SelectedItem and iNowIndex; when none is
        /// flagged, nothing is selected and iNowIndex is left as it was.
        /// </summary>
        private void UpdateProfileListBox()
        {
            profile_box.Items.Clear();
            foreach (ProfileInfo field in _profileInfo)
            {
                ProfileItem CurrentItem = new ProfileItem(field.IsSelected);
                CurrentItem.ItemName = field.ProfileName;
                CurrentItem.ImageFileName = field.ProfileIconPath;
                profile_box.Items.Add(CurrentItem);

                if (field.IsSelected == true)
                {
                    profile_box.SelectedItem = CurrentItem;
                    iNowIndex = profile_box.Items.Count - 1;
                }
            }
            profile_box.ScrollIntoView(profile_box.SelectedItem);
        }

        /// <summary>
        /// Turning a device on or off on the macro page saves at once, which also pushes the new
        /// filters.
        /// </summary>
        void pageMacro_DeviceEnableEvent(DataCenter.KeyGlobal.DeviceType device, bool bEnable)
        {
            Save();
        }

        private void NotifySaveEvent()
        {
            lbl_save.Foreground = Brushes.White;
        }

        /// <summary>
        /// Tabs 0 and 1 navigate only when the page actually changes. Tab 2 always switches the
        /// LEDs on, notifies through the log and unlocks the selection; it relies on pageKbcolor
        /// and setcolor, which exist only when lighting is supported.
        /// </summary>
        private void page_TabSelectedEvent(object sender, int tab)
        {
            switch (tab)
            {
                case 0:
                    if (iCurrentPage != 0)
                    {
                        myFrame.NavigationService.Navigate(pageMacro);
                        pageMacro.Change2Macro();
                    }
                    iCurrentPage = 0;
                    break;
                case 1:
                    if (iCurrentPage != 1)
                    {
                        myFrame.NavigationService.Navigate(pageMacro);
                        pageMacro.Change2Static();
                    }
                    iCurrentPage = 1;
                    break;
                case 2:
                    pageKbcolor.TurnOnLed();
                    setcolor.SetLEDKBOn();
                    UpdateKbColor();
                    myFrame.NavigationService.Navigate(pageKbcolor);
                    pageMacro_LockSelectionEvent(false);
                    iCurrentPage = 2;
                    break;
            }
        }

        /// <summary>
        /// Ignored while the macro page holds the lock.
        /// </summary>
        private void Profile_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLock) return;
            if (sender == btn_delete)
            {
                DeleteProfile();
            }
            else if (sender == btn_add)
            {
                AddProfile();
            }
            else if (sender == btn_import)
            {
                ImportProfile();
            }
            else if (sender == btn_export)
            {
                ExportProfile();
            }
        }

        /// <summary>
        /// Runs only for user-driven changes. The old profile is saved with a notice, the selection
        /// flags in the items and the data are updated together, iNowIndex moves, the driver and
        /// pages follow, and a final save without notice stores the new selection to the file.
        /// </summary>
        private void profile_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (IsLockSelected == true)
                    return;
                if (iNowIndex == profile_box.SelectedIndex)
                    return;
                Console.WriteLine("profile_box_SelectionChanged");
                SaveCurrentProfile((ProfileItem)profile_box.Items[iNowIndex], xmlFileName,true);
                for (int i = 0; i < profile_box.Items.Count; i++)
                {
                    ProfileItem itemField = (ProfileItem)profile_box.Items[i];
                    if (i == profile_box.SelectedIndex)
                    {
                        itemField.IsSelect = true;
                    }
                    else
                    {
                        itemField.IsSelect = false;
                    }
                    _profileInfo[i].IsSelected = itemField.IsSelect;
                }
                iNowIndex = profile_box.SelectedIndex;
                SetKbData();
                LoadProfile(profile_box.SelectedIndex);
                if (Support3LedKB == true)
                {
                    pageKbcolor.LoadColor();
                }
                // Any exception in this sequence is swallowed, which can leave the save and the
                // selection flags partly updated.
                SaveCurrentProfile((ProfileItem)profile_box.Items[iNowIndex], xmlFileName,false);
            }
            catch
            {
            }
        }

        private void btn_arrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The list box's first visual child is taken as a Decorator that wraps the
            // ScrollViewer; each click moves the view by one unit.
            ScrollViewer scroll = (VisualTreeHelper.GetChild(profile_box, 0) as Decorator).Child as ScrollViewer;
            if (scroll != null)
            {
                if (sender == btn_arrowdown)
                {
                    scroll.ScrollToVerticalOffset(scroll.VerticalOffset + 1);
                    return;
                }
                if (sender == btn_arrowup)
                {
                    scroll.ScrollToVerticalOffset(scroll.VerticalOffset - 1);
                }
            }
        }

        /// <summary>
        /// The editor is modal. Its event updates the list item immediately, and afterwards the
        /// data entry takes the editor's final icon path and name; neither is written to the file
        /// here.
        /// </summary>
        private void profile_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsLock)
                return;
            if (profile_box.SelectedItem != null)
            {
                pageMacro.Tips = _strTips4ProfileEdit;
                ProfileEditor pe = new ProfileEditor(_profileInfo[profile_box.SelectedIndex].ProfileName, _profileInfo[profile_box.SelectedIndex].ProfileIconPath);
                pe.ProfileEditEvent += new ProfileEditor.ProfileEditHandler(pe_ProfileEditEvent);
                pe.ShowDialog();
                _profileInfo[profile_box.SelectedIndex].ProfileIconPath = pe.IconPath;
                _profileInfo[profile_box.SelectedIndex].ProfileName = pe.ProfileName;
            }
        }

        private void pe_ProfileEditEvent(string name, ImageSource source)
        {
            ProfileItem item = (ProfileItem)profile_box.Items[profile_box.SelectedIndex];
            item.myName.Text = name;
            item.myImage.Source = source;           
        }

        private void profile_box_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The up arrow is shown as off only at the top.
            if (e.VerticalOffset == 0)
            {
                btn_arrowup.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/MainImg/btn_arrowup_off.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                btn_arrowup.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/MainImg/btn_arrowup_mouseover.png", UriKind.RelativeOrAbsolute));
            }

            // Viewport plus offset equal to the extent means the view is at the bottom, and the
            // down arrow is shown as off.
            if (e.ViewportHeight + e.VerticalOffset == e.ExtentHeight)
            {
                btn_arrowdown.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/MainImg/btn_arrowdown_off.png", UriKind.RelativeOrAbsolute));
            }
            else if (e.ViewportHeight + e.VerticalOffset < e.ExtentHeight)
            {
                btn_arrowdown.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/MainImg/btn_arrowdown_mouseover.png", UriKind.RelativeOrAbsolute));
            }
        }
        /// <summary>
        /// Saving also notifies through the log, but only when lighting is supported.
        /// </summary>
        private void btn_save_MouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLock)
                return;
            Save();
            if (Support3LedKB == true)
            {
                UpdateKbColor();
            }
        }

        private void btn_back_MouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            // White save text marks unsaved changes. On OK the stored profiles are read back from
            // profile.xml and the color page is reset from them before exiting; Cancel keeps the
            // window open.
            if (lbl_save.Foreground == Brushes.White)//dirty,no save
            {
                MessageBoxResult result;
                result = MessageBox.Show(_strBackNotice,
                    _strComboKeys,
                    MessageBoxButton.OKCancel, MessageBoxImage.Question
                );
                if (result == MessageBoxResult.OK)
                {
                    if (Support3LedKB == true)
                    {
                        if (XmlRW.LoadXml(xmlFileName, false, out _profileInfo))
                        {
                            pageKbcolor.ReloadDefault(_profileInfo[profile_box.SelectedIndex].kbColorData);
                        }
                    }
                    Environment.Exit(0);
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            // With nothing unsaved, the window exits without asking.
            Environment.Exit(0);
        }


        private void btn_clean_MouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLock)
                return;

            MessageBoxResult result;
            result = MessageBox.Show(_strCleanNotice,
                _strComboKeys,
                MessageBoxButton.OKCancel, MessageBoxImage.Question
            );
            if (result == MessageBoxResult.OK)
            {
                // Pages 0 and 1 clean the driver filters and clear the macro page; page 2 resets
                // only the color page. Either way the result is saved at once, without the forced
                // keyboard enable.
                if (iCurrentPage == 0 || iCurrentPage == 1)
                {
                    setkb.SetKbCleanFilter();
                    setkb.SetMouseCleanFilter();
                    pageMacro.ResetUi();
                }
                if (Support3LedKB == true)
                {
                    if (iCurrentPage == 2)
                    {
                        pageKbcolor.Reset();
                    }
                }
                bHotkeyEvent = true;
                SaveCurrentProfile((ProfileItem)profile_box.SelectedItem, xmlFileName, true);
                lbl_save.Foreground = Brushes.Black;
                if (iCurrentPage == 0 || iCurrentPage == 1)
                {
                    UpdateTrayIcon(0);
                }
            }
        }

        /// <summary>
        /// These three handlers pass lighting commands through only when setcolor was created.
        /// </summary>
        private void pageKbcolor_SetAutoLBEvent(bool bStart)
        {
            if (setcolor != null)
            {
                setcolor.StartAutoLightBar(bStart);

            }
        }

        private void pageKbcolor_DisableModeEvent()
        {
            if (setcolor != null)
            {
                setcolor.DisKbMode();
            }
        }

        private void pageKbcolor_KbOnOffEvent(bool bIsOn)
        {
            if (setcolor != null)
            {
                setcolor.Notice_KbLedOn(bIsOn);
            }
        }

        /// <summary>
        /// Lets either page start a window drag, for example from its own title area.
        /// </summary>
        private void pageMacro_NotifyDragMoveEvent()
        {
            DragMove();
        }

        /// <summary>
        /// The profile cover is shown in every state. Counting locks both the buttons and the
        /// selection and covers the last row; TimeExpired releases the buttons, shows save and
        /// clean again and marks unsaved changes, while IsLockSelected keeps its value.
        /// </summary>
        private void pageMacro_Lock4StaEvent(DevicePage.Page_KB.StaState state)
        {
            profile_disable.Visibility = Visibility.Visible;

            switch (state)
            {
                case DevicePage.Page_KB.StaState.WaitingKeyRelease:
                    IsLock = false;

                    lastrow_disable.Visibility = Visibility.Hidden;
                    btn_clean.Visibility = Visibility.Hidden;
                    img_clean.Visibility = Visibility.Hidden;
                    lbl_clean.Visibility = Visibility.Hidden;
                    btn_save.Visibility = Visibility.Hidden;
                    btn_save_img.Visibility = Visibility.Hidden;
                    lbl_save.Visibility = Visibility.Hidden;
                    break;

                case DevicePage.Page_KB.StaState.Detecting:
                    IsLock = false;
                    IsLockSelected = false;

                    lastrow_disable.Visibility = Visibility.Hidden;
                    btn_clean.Visibility = Visibility.Hidden;
                    img_clean.Visibility = Visibility.Hidden;
                    lbl_clean.Visibility = Visibility.Hidden;
                    btn_save.Visibility = Visibility.Hidden;
                    btn_save_img.Visibility = Visibility.Hidden;
                    lbl_save.Visibility = Visibility.Hidden;
                    break;

                case DevicePage.Page_KB.StaState.Counting:
                    IsLock = true;
                    IsLockSelected = true;

                    lastrow_disable.Visibility = Visibility.Visible;
                    break;

                case DevicePage.Page_KB.StaState.TimeExpired:
                    IsLock = false;

                    lastrow_disable.Visibility = Visibility.Hidden;
                    btn_clean.Visibility = Visibility.Visible;
                    img_clean.Visibility = Visibility.Visible;
                    lbl_clean.Visibility = Visibility.Visible;
                    btn_save.Visibility = Visibility.Visible;
                    btn_save_img.Visibility = Visibility.Visible;
                    lbl_save.Visibility = Visibility.Visible;
                    lbl_save.Foreground = Brushes.White;
                    break;
            }
        }

        /// <summary>
        /// Locking disables the list, hides save and clean, disables both devices at the driver and
        /// detaches the selection handler. Unlocking reverses the UI changes and re-enables only
        /// the devices the selected profile has turned on.
        /// </summary>
        private void pageMacro_LockSelectionEvent(bool bLock)
        {
            IsLock = bLock;

            Cursor cursor;
            if (IsLock)
            {
                profile_box.IsEnabled = false;
                cursor = Cursors.No;
                profile_disable.Visibility = Visibility.Visible;
                btn_clean.Visibility = Visibility.Hidden;
                img_clean.Visibility = Visibility.Hidden;
                lbl_clean.Visibility = Visibility.Hidden;
                btn_save.Visibility = Visibility.Hidden;
                btn_save_img.Visibility = Visibility.Hidden;
                lbl_save.Visibility = Visibility.Hidden;
                setkb.SetKbDisableFilter();
                setkb.SetMouseDisableFilter();
                profile_box.SelectionChanged -= new SelectionChangedEventHandler(profile_box_SelectionChanged);
            }
            else
            {
                profile_box.IsEnabled = true;
                cursor = Cursors.Hand;
                profile_disable.Visibility = Visibility.Hidden;
                btn_clean.Visibility = Visibility.Visible;
                img_clean.Visibility = Visibility.Visible;
                lbl_clean.Visibility = Visibility.Visible;
                btn_save.Visibility = Visibility.Visible;
                btn_save_img.Visibility = Visibility.Visible;
                lbl_save.Visibility = Visibility.Visible;
                if (_profileInfo[profile_box.SelectedIndex].IsKbEnable == true)
                {
                    setkb.SetKbEnableFilter();
                }
                if (_profileInfo[profile_box.SelectedIndex].IsMouseEnable == true)
                {
                    setkb.SetMouseEnableFilter();
                }
                // Unlocking also runs when the list is already unlocked, so any attached handler
                // is detached first.
                profile_box.SelectionChanged -= new SelectionChangedEventHandler(profile_box_SelectionChanged);
                profile_box.SelectionChanged += new SelectionChangedEventHandler(profile_box_SelectionChanged);
            }
            profile_box.Cursor = cursor;
            lbl_add.Cursor = cursor;
            lbl_del.Cursor = cursor;
            lbl_export.Cursor = cursor;
            lbl_import.Cursor = cursor;
        }

        /// <summary>
        /// The sender's Tag selects the button: "0" back, "1" save, "2" clean; hovering brightens
        /// its image and shows its tip on the macro page.
        /// </summary>
        private void btn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (((Rectangle)sender).Tag.ToString() == "0")
            {
                btn_back_img.Opacity = 1;
                pageMacro.Tips = _strTips4Back;
            }
            else if (((Rectangle)sender).Tag.ToString() == "1")
            {
                btn_save_img.Opacity = 1;
                pageMacro.Tips = _strTips4Save;
            }
            else if (((Rectangle)sender).Tag.ToString() == "2")
            {
                img_clean.Opacity = 1;
                pageMacro.Tips = _strTips4CleanAll;
            }
        }

        /// <summary>
        /// Restores the half-opacity resting look for the same three Tag values.
        /// </summary>
        private void btn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (((Rectangle)sender).Tag.ToString() == "0")
            {
                btn_back_img.Opacity = 0.5;
            }
            else if (((Rectangle)sender).Tag.ToString() == "1")
            {
                btn_save_img.Opacity = 0.5;
            }
            else if (((Rectangle)sender).Tag.ToString() == "2")
            {
                img_clean.Opacity = 0.5;
            }
        }

        private void profile_box_MouseEnter(object sender, MouseEventArgs e)
        {
            pageMacro.Tips = _strTips4Profile;
        }
        private void profile_bg_MouseEnter(object sender, MouseEventArgs e)
        {
            pageMacro.Tips = _strTips4Profile;
        }
        /// <summary>
        /// If logoF.png sits in the startup folder, it is shown and the clean button is moved to
        /// the right edge.
        /// </summary>
        private void Check_Logo_Exist()
        {
            string _strLogoPath = System.Windows.Forms.Application.StartupPath + "\\logoF.png";
            if (System.IO.File.Exists(_strLogoPath))
            {
                BitmapImage b1 = new BitmapImage();
                b1.BeginInit();
                b1.UriSource = new Uri(_strLogoPath, UriKind.RelativeOrAbsolute);
                b1.EndInit();
                logoF.Visibility = Visibility.Visible;
                logoF.Source = b1;
                btn_clean.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
        }
    }
    
}
