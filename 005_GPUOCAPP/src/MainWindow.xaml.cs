/*
 * Drives a WPF window that shows a GPU's core clock, memory clock and temperature as three arc
 * gauges, and lets the user switch a core and memory clock offset on or off and save it. Hardware
 * values come from native NVGPU_DLL.dll functions. The constructor starts that API, then
 * UpdatePageUI reads the selected card's limits and readings, sets the sliders and toggles, and
 * starts a 100 ms timer. In each run of ten ticks, the timer polls the DLL once and then eases the
 * arcs toward their new angles. Saved offsets live in per-card HKCU registry values, are applied
 * by running gpuoccontrol.exe through WMIEvent, and can be saved only on AC power.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Globalization;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.ServiceProcess;


using Microsoft.Expression.Shapes;
using Microsoft.Expression.Media;
namespace GPUOC_APP
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared event log used by GPUOCmax_fail and GPUOCmax_pass; its Source and Log are
        /// assigned in the constructor, so entries can only be written after a window has been
        /// constructed.
        /// </summary>
        private static EventLog outlog = new EventLog();
        /// <summary>
        /// Window size as set by the XAML before FitWindowSize rescales it; kept so the scaling is
        /// computed from the designed size and not from an already scaled one.
        /// </summary>
        private double _dbRawWidth;
        private double _dbRawHeight;
        /// <summary>
        /// Ratios of a 1920x1080 reference to the primary screen size; the Warnings dialogs are
        /// divided by them too, so dialogs scale the same way as this window.
        /// </summary>
        private float rateW;
        private float rateH;
        /// <summary>
        /// Latest raw readings from the DLL for core clock, memory clock and temperature; the
        /// memory value may be capped to MemoryFreqFull before it is used for the arc.
        /// </summary>
        private int freq_new;
        private int freq_M_new;
        private int Temp_new;
        /// <summary>
        /// Largest allowed core and memory offsets reported by the driver; they become the slider
        /// maximums, and a core value of 0 puts the page into the disabled state through
        /// GPUOCmax_fail.
        /// </summary>
        private int GPUOCmax;
        private int MemoryOCmax;
        /// <summary>
        /// Full-scale values of the three gauges: core is boost clock plus current offset, memory
        /// is the driver's memory maximum, and temperature is the driver's default maximum.
        /// </summary>
        private int GPUfreqfull;
        private int MemoryFreqFull;
        private int GPUTempFull;
        /// <summary>
        /// Last fill colour written by Update_freq_ui_color for the core arc; the M and T groups
        /// below hold the same for the memory and temperature arcs.
        /// </summary>
        private byte b_old;
        private byte g_old = 255;
        private byte r_old = 36;

        private byte Mb_old;
        private byte Mg_old = 255;
        private byte Mr_old = 36;

        /// <summary>
        /// Helper that runs gpuoccontrol.exe and updates the overclock icon; it is created only
        /// when InitGPU_API succeeds.
        /// </summary>
        private WMIEvent SetWMI;
        /// <summary>
        /// Phase counter for Read_timer_Tick: 0 or 11 means poll the hardware, 2 through 10 are
        /// animation steps, so one poll happens every ten 100 ms ticks.
        /// </summary>
        private int timer_count = 0;
        /// <summary>
        /// Set when a new reading moves a gauge target; cleared on the tenth tick, after the arc
        /// has been snapped to its exact angle.
        /// </summary>
        private bool updateFreqUI = false;
        private bool updateMemoryFreqUI = false;
        private bool updateTempUI = false;
        /// <summary>
        /// Set after a save so the next poll re-reads the core and memory maximums; it stays set
        /// until Set_GPU_Number succeeds.
        /// </summary>
        private bool updateOCMaxUI = false;
        /// <summary>
        /// Start and target EndAngle of each arc for the current animation, both in the -127..127
        /// range used by the gauges.
        /// </summary>
        private double angle_old;
        private double angle_new;
        private double angle_old_M;
        private double angle_new_M;

        private double angle_old_T;
        private double angle_new_T;

        private byte Tb_old = 211;
        private byte Tg_old = 225;
        private byte Tr_old = 120;
        /// <summary>
        /// Text for the AC-power dialog; the English default is replaced by the ini value in
        /// LoadMultiLang.
        /// </summary>
        private string warning_tag = "Please plug in the power.";
        /// <summary>
        /// Localized label prefix placed in front of each card's name on GPU_Name and
        /// BTN_SelectCard.
        /// </summary>
        private string GPUNamelang = "";
        /// <summary>
        /// Polling and animation timer; its interval and Tick handler are set in UpdatePageUI, not
        /// at construction.
        /// </summary>
        DispatcherTimer Read_timer = new DispatcherTimer();
        public MainWindow()
        {
            // Must run first so the named XAML controls exist before LoadMultiLang writes their
            // text.
            InitializeComponent();
            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log = "OutLog";
            LoadMultiLang();
            // The designed size is captured before FitWindowSize changes Width and Height.
            _dbRawWidth = Width;
            _dbRawHeight = Height;
            FitWindowSize();

            // A return of 0 means the native GPU API is ready; any other value leaves the window
            // showing only the static labels, with the save and toggle controls disabled.
            int hr = InitGPU_API();
            if (hr == 0)
            {
                SetWMI = new WMIEvent();
                // The DLL returns a pointer to a UTF-16 string, which PtrToStringUni copies into a
                // managed string.
                string tmp = Marshal.PtrToStringUni(Get_GPU_name());
                GPU_Name.Content = GPUNamelang + " " + tmp;
                int cardTotal = Get_GPU_TotalNumber();
                // With fewer than two cards, the card switch button is disabled; otherwise it
                // shows the second card's name so a click can swap the two.
                if (cardTotal < 2)
                {
                    BTN_SelectCard.IsEnabled = false;
                    BTN_SelectCard.Content = GPUNamelang + " N/A";
                }
                else
                {
                    tmp = Marshal.PtrToStringUni(Get_GPU_name2());
                    BTN_SelectCard.Content = GPUNamelang + " " + tmp;
                }
                // Reads the first card's limits and readings, sets the controls, and starts the
                // timer.
                UpdatePageUI();
            }
            else
            {
                // Without the GPU API, nothing can be read or applied, so the save button is
                // hidden and the toggles and slider grid are locked.
                BTN_save.Visibility = Visibility.Hidden;
                BTN_OFF.IsEnabled = false;
                BTN_ON.IsEnabled = false;
                grid_inc.IsEnabled = false;
            }
        }

        /// <summary>
        /// Fills the UI labels from oclanguage.ini in the executable's folder, using a section
        /// chosen from the current culture name. Each key lookup reuses the same 255-character
        /// StringBuilder; a missing key yields the literal text "null". Any exception is swallowed,
        /// so the labels set before the failure keep their new text and the rest keep their XAML
        /// text.
        /// </summary>
        private void LoadMultiLang()
        {
            StringBuilder sb = new StringBuilder(255);
            String def = "null";
            Int32 nSize = 255;
            //Apply for an object to get the running directory, this directory is the executable file, namely.exe file directory
            var dir = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            FontFamily font = new FontFamily("Calibri");

            // Lower-cased so the substring tests below can use lower-case codes such as "zh-cn".
            var Language = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
            try
            {
                // Substring tests run in order and the first match wins, so a short early code
                // such as "es" or "de" captures any culture name containing those letters; a name
                // matching none of them, for example "nl-nl", falls back to the "en-US" section.
                if (Language.Contains("en-"))
                {
                    Language = "en-US";
                }
                else if (Language.Contains("es")) { Language = "es"; }
                else if (Language.Contains("de")) { Language = "de"; }
                else if (Language.Contains("it")) { Language = "it"; }
                else if (Language.Contains("ja")) { Language = "ja"; }
                else if (Language.Contains("ko")) { Language = "ko"; }
                else if (Language.Contains("zh-cn")) { Language = "zh-cn"; }
                else if (Language.Contains("zh-tw")) { Language = "zh-tw"; }
                else if (Language.Contains("fr-fr")) { Language = "fr-fr"; }
                else if (Language.Contains("fr-ca")) { Language = "fr-ca"; }
                else if (Language.Contains("pt-br")) { Language = "pt-br"; }
                else if (Language.Contains("pt-pt")) { Language = "pt-pt"; }
                else if (Language.Contains("tr-tr")) { Language = "tr-tr"; }
                else if (Language.Contains("th-th")) { Language = "th-th"; }
                else if (Language.Contains("vi-vn")) { Language = "vi-vn"; }
                else if (Language.Contains("ru")) { Language = "ru"; }
                else { Language = "en-US"; }

                // GetPrivateProfileString overwrites the buffer on each call, so each value is
                // copied out with ToString before the next lookup.
                GetPrivateProfileString(Language, "GPU_Name", def, sb, nSize, dir + "\\oclanguage.ini");
                GPUNamelang = sb.ToString();
                // These three languages get a smaller title font, presumably for longer card-name
                // text; the value 45 is simply what the code sets.
                if (Language == "ru" || Language == "fr-ca" || Language == "es")
                {
                    GPU_Name.FontSize = 45;
                }
                GetPrivateProfileString(Language, "GPU_core", def, sb, nSize, dir + "\\oclanguage.ini");
                GPU_core.Text = sb.ToString();
                GetPrivateProfileString(Language, "MHz", def, sb, nSize, dir + "\\oclanguage.ini");
                // The same MHz unit string is shared by the three gauge unit labels.
                MHz.Text = sb.ToString();
                MHz_Copy.Content = sb.ToString();
                MHz_Copy1.Content = sb.ToString();
                MHz_Copy2.Content = sb.ToString();
                GetPrivateProfileString(Language, "GPU_boost", def, sb, nSize, dir + "\\oclanguage.ini");
                GPU_boost.Content = sb.ToString();

                GetPrivateProfileString(Language, "GPU_oc", def, sb, nSize, dir + "\\oclanguage.ini");
                GPU_oc.Content = sb.ToString();
                GetPrivateProfileString(Language, "BTN_ON", def, sb, nSize, dir + "\\oclanguage.ini");
                BTN_ON.Content = sb.ToString();
                GetPrivateProfileString(Language, "BTN_OFF", def, sb, nSize, dir + "\\oclanguage.ini");
                BTN_OFF.Content = sb.ToString();
                GetPrivateProfileString(Language, "GPU_Inc", def, sb, nSize, dir + "\\oclanguage.ini");
                GPU_Inc.Text = sb.ToString();
                GetPrivateProfileString(Language, "BTN_quit", def, sb, nSize, dir + "\\oclanguage.ini");
                BTN_quit.Content = sb.ToString();
                GetPrivateProfileString(Language, "BTN_save", def, sb, nSize, dir + "\\oclanguage.ini");
                BTN_save.Content = sb.ToString();
                GetPrivateProfileString(Language, "warning_tag", def, sb, nSize, dir + "\\oclanguage.ini");
                warning_tag = sb.ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scales the window so its designed size maps to the primary screen: rateW = 1920 /
        /// screenWidth, then Width = raw / rateW / 2. On a 1920-wide screen rateW is 1, so the
        /// window is half its XAML width; on a 3840-wide screen rateW is 0.5, so it keeps the full
        /// XAML width.
        /// </summary>
        private void FitWindowSize()
        {
            var screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            var screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            rateW = 1920 / (float)screenWidth;
            rateH = 1080 / (float)screenHeight;
            Width = _dbRawWidth / rateW / 2;
            Height = _dbRawHeight / rateH / 2;
            // Centering is set after the size change so the window is placed using the scaled
            // size.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            InvalidateVisual();

        }

        /// <summary>
        /// Ticks every 100 ms. When timer_count is 0 or 11, it resets the count to 1, which the
        /// trailing increment turns into 2, and polls the DLL, recomputing arc targets for any
        /// value that changed. Ticks with counts 2 to 10 each move every flagged arc by one tenth
        /// of its start-to-target distance; on count 10 the arc is snapped to the exact target and
        /// its flag is cleared. Count 11 polls again, so there are ten ticks per one-second cycle.
        /// </summary>
        void Read_timer_Tick(object sender, EventArgs e)
        {
            if (timer_count == 11 || timer_count == 0)
            {
                timer_count = 1;
                // Clock values are refreshed only when the DLL reports a successful bulk read; the
                // temperature has its own availability check below.
                if (Get_GPU_ALLInfo() == true)
                {
                    freq_new = Get_GPU_Graphics_Clock();
                    // The label holds the last shown value, so Convert.ToInt16 on its content
                    // detects a change; only a change starts a new animation.
                    if (Convert.ToInt16(GPU_freq_v.Content) != freq_new)
                    {
                        updateFreqUI = true;
                        // Update_freq_ui reads the arc's current EndAngle as the animation start,
                        // so it must run before the animation ticks move the arc.
                        Update_freq_ui(freq_new);
                        GPU_freq_v.Content = freq_new;
                    }
                    freq_M_new = Get_GPU_Memory_Clock();
                    if (Convert.ToInt16(memory_freq_v.Content) != freq_M_new)
                    {
                        updateMemoryFreqUI = true;
                        // The label shows the raw memory clock, while the value is capped to
                        // MemoryFreqFull before it becomes the arc target, so the arc cannot
                        // exceed its full scale.
                        memory_freq_v.Content = freq_M_new;
                        if (MemoryFreqFull < freq_M_new)
                        {
                            freq_M_new = MemoryFreqFull;
                        }
                        Update_Memoryfreq_ui(freq_M_new);
                    }
                }
                if (CheckGPU_Thermal())
                {
                    Temp_new = Get_GPU_Temp();
                    if (Convert.ToInt16(Temp_v.Content) != Temp_new)
                    {
                        updateTempUI = true;
                        Temp_v.Content = Temp_new.ToString();
                        Update_Temp_ui(Temp_new);
                    }
                }
                // After a save, the maximums are re-read for the card named by GPU_Item_Curr; a
                // label containing "2" maps to card index 1, anything else to index 0.
                if (updateOCMaxUI)
                {
                    if (GPU_Item_Curr.Content.ToString().Contains("2"))
                    {
                        int hr = Set_GPU_Number(1);
                        if (hr == 0)
                        {
                            // The core gauge's full scale is the boost clock plus the offset
                            // currently reported by the driver, so it moves with the applied
                            // offset.
                            GPUfreqfull = Get_GPU_Boost_Clock() + Get_GPU_Overclock_range();
                            GPU_max.Content = GPUfreqfull.ToString();
                            MemoryFreqFull = Get_Memory_OC_max();
                            M_max.Content = MemoryFreqFull.ToString();
                            // The flag is cleared only on success, so a failed Set_GPU_Number is
                            // retried on the next poll.
                            updateOCMaxUI = false;
                        }
                    }
                    else
                    {
                        int hr = Set_GPU_Number(0);
                        if (hr == 0)
                        {
                            GPUfreqfull = Get_GPU_Boost_Clock() + Get_GPU_Overclock_range();
                            GPU_max.Content = GPUfreqfull.ToString();
                            MemoryFreqFull = Get_Memory_OC_max();
                            M_max.Content = MemoryFreqFull.ToString();
                            updateOCMaxUI = false;
                        }
                    }
                }
            }
            else
            {
                if (updateFreqUI)
                {
                    // The step is one tenth of the distance, for example 0 to 50 degrees moves 5
                    // degrees per tick; the snap on tick 10 removes any rounding left over.
                    if (angle_old > angle_new)
                    {
                        double decDeg = (angle_old - angle_new) / 10;
                        Arc_freq.EndAngle -= decDeg;
                    }
                    else
                    {
                        double update_deg = (angle_new - angle_old) / 10;
                        Arc_freq.EndAngle += update_deg;
                    }
                    if (timer_count == 10)
                    {
                        Arc_freq.EndAngle = angle_new;
                        updateFreqUI = false;
                    }
                    // The clamp keeps the arc inside the gauge's -127..127 sweep even if a target
                    // falls outside it.
                    if (Arc_freq.EndAngle > 127)
                    {
                        Arc_freq.EndAngle = 127;
                    }
                    else if (Arc_freq.EndAngle < -127)
                    {
                        Arc_freq.EndAngle = -127;
                    }
                    // The colour is recomputed from the clamped angle on every animation step, so
                    // the fill changes gradually with the sweep.
                    Update_freq_ui_color((int)Arc_freq.EndAngle);
                }
                if (updateMemoryFreqUI)
                {
                    if (angle_old_M > angle_new_M)
                    {
                        double decDeg = (angle_old_M - angle_new_M) / 10;
                        Arc_freq_Memory.EndAngle -= decDeg;
                    }
                    else
                    {
                        double update_deg = (angle_new_M - angle_old_M) / 10;
                        Arc_freq_Memory.EndAngle += update_deg;
                    }
                    if (timer_count == 10)
                    {
                        Arc_freq_Memory.EndAngle = angle_new_M;
                        updateMemoryFreqUI = false;
                    }
                    if (Arc_freq_Memory.EndAngle > 127)
                    {
                        Arc_freq_Memory.EndAngle = 127;
                    }
                    else if (Arc_freq_Memory.EndAngle < -127)
                    {
                        Arc_freq_Memory.EndAngle = -127;
                    }
                    Update_Memoryfreq_ui_color((int)Arc_freq_Memory.EndAngle);
                }
                if (updateTempUI)
                {
                    if (angle_old_T > angle_new_T)
                    {
                        double decDeg = (angle_old_T - angle_new_T) / 10;
                        Arc_freq_Temp.EndAngle -= decDeg;
                    }
                    else
                    {
                        double update_deg = (angle_new_T - angle_old_T) / 10;
                        Arc_freq_Temp.EndAngle += update_deg;
                    }
                    if (timer_count == 10)
                    {
                        Arc_freq_Temp.EndAngle = angle_new_T;
                        updateTempUI = false;
                    }
                    if (Arc_freq_Temp.EndAngle > 127)
                    {
                        Arc_freq_Temp.EndAngle = 127;
                    }
                    else if (Arc_freq_Temp.EndAngle < -127)
                    {
                        Arc_freq_Temp.EndAngle = -127;
                    }
                    Update_Temp_ui_color((int)Arc_freq_Temp.EndAngle);
                }
            }
            timer_count++;
        }
        /// <summary>
        /// Maps a core clock of 0..GPUfreqfull onto an angle of -127..127. The scale is rounded to
        /// one decimal: with GPUfreqfull 2540, range is 10.0, so 1270 MHz gives round(127) - 127 =
        /// 0 and 2540 MHz gives 127.
        /// </summary>
        private void Update_freq_ui(int freq)
        {
            // The animation starts from where the arc is now, even if an earlier animation was
            // still in progress.
            angle_old = Arc_freq.EndAngle;
            double range = Math.Round((GPUfreqfull / (double)254), 1);
            angle_new = Math.Round(freq / range, 0) - 127;
        }
        /// <summary>
        /// Shifts the angle to 0..254 and picks a colour with fixed alpha 224. In the lower half,
        /// green is 255 and red falls as the angle rises, for example shifted 100 gives (9, 255,
        /// 174). In the upper half, red rises and green falls, for example shifted 200 gives (73,
        /// 110, 235).
        /// </summary>
        private void Update_freq_ui_color(int EndAngle)
        {
            EndAngle += 127;
            byte r, g, b;
            if (EndAngle < 128)
            {
                r = (byte)((127 - EndAngle) / 3);
                g = 255;
                b = (byte)((EndAngle * 2) - 26);
            }
            else
            {
                r = (byte)(EndAngle - 127);
                g = (byte)((255 - EndAngle) * 2);
                // Integer division: EndAngle / 27 adds only 4 to 9 to the blue base across the
                // upper half.
                b = (byte)(228 + EndAngle / 27);

            }

            Color arc_color = new Color();
            arc_color.A = 224;
            arc_color.R = r;
            arc_color.G = g;
            arc_color.B = b;
            Brush newBrush = new SolidColorBrush(arc_color);
            Arc_freq.Fill = newBrush;
            r_old = r;
            g_old = g;
            b_old = b;
        }

        /// <summary>
        /// Same mapping as Update_freq_ui, using MemoryFreqFull as the full scale, so a value of
        /// MemoryFreqFull lands at 127.
        /// </summary>
        private void Update_Memoryfreq_ui(int freq)
        {
            angle_old_M = Arc_freq_Memory.EndAngle;
            double range = Math.Round((MemoryFreqFull / (double)254), 1);
            angle_new_M = Math.Round(freq / range, 0) - 127;
        }
        /// <summary>
        /// Same colour ramp as Update_freq_ui_color, applied to the memory arc and stored in the
        /// M-prefixed fields.
        /// </summary>
        private void Update_Memoryfreq_ui_color(int EndAngle)
        {
            EndAngle += 127;
            byte r, g, b;
            if (EndAngle < 128)
            {
                r = (byte)((127 - EndAngle) / 3);
                g = 255;
                b = (byte)((EndAngle * 2) - 26);
            }
            else
            {
                r = (byte)(EndAngle - 127);
                g = (byte)((255 - EndAngle) * 2);
                b = (byte)(228 + EndAngle / 27);

            }
            Color arc_color = new Color();
            arc_color.A = 224;
            arc_color.R = r;
            arc_color.G = g;
            arc_color.B = b;
            Brush newBrush = new SolidColorBrush(arc_color);
            Arc_freq_Memory.Fill = newBrush;
            Mr_old = r;
            Mg_old = g;
            Mb_old = b;
        }

        /// <summary>
        /// Maps a temperature onto -127..127 against GPUTempFull; with GPUTempFull 100, range
        /// rounds from 0.39 to 0.4, so 60 degrees gives 150 - 127 = 23.
        /// </summary>
        private void Update_Temp_ui(int temp)
        {
            angle_old_T = Arc_freq_Temp.EndAngle;
            double range = Math.Round((GPUTempFull / (double)254), 1);
            angle_new_T = Math.Round(temp / range, 0) - 127;
        }
        /// <summary>
        /// Uses two fixed colours: the blue tone while the shifted angle is below 128, and red from
        /// 128 up. With the 0.4 scale above, 60 degrees shifts to 150 and is drawn red.
        /// </summary>
        private void Update_Temp_ui_color(int EndAngle)
        {
            EndAngle += 127;
            byte r, g, b;
            if (EndAngle < 128)
            {
                r = 71;
                g = 194;
                b = 240;
            }
            else
            {
                r = 255;
                g = 0;
                b = 0;
            }
            Color arc_color = new Color();
            arc_color.A = 224;
            arc_color.R = r;
            arc_color.G = g;
            arc_color.B = b;
            Brush newBrush = new SolidColorBrush(arc_color);
            Arc_freq_Temp.Fill = newBrush;
            Tr_old = r;
            Tg_old = g;
            Tb_old = b;
        }

        /// <summary>
        /// The timer is stopped before closing so no tick touches the controls of a closing window.
        /// </summary>
        private void BTN_Back_Click(object sender, RoutedEventArgs e)
        {
            Read_timer.Stop();
            this.Close();
        }
        /// <summary>
        /// Saving requires AC power. With the OFF toggle checked, it zeroes the stored offsets of
        /// the current card at once and applies them; with ON checked, it opens a confirmation
        /// dialog whose OK handler writes the slider values. On battery, only the power warning is
        /// shown.
        /// </summary>
        private void BTN_save_Click(object sender, RoutedEventArgs e)
        {
            PowerLineStatus sta = SystemParameters.PowerLineStatus;
            if (sta == PowerLineStatus.Online)
            {
                if (BTN_OFF.IsChecked == true)
                {
                    // A label containing "2" selects the second card's registry values and index
                    // "1" for gpuoccontrol.exe; anything else selects the first card and "0".
                    if ((GPU_Item_Curr.Content.ToString().Contains("2")))
                    {
                        // Registry values must be written before SetGPUOC, because SetGPUOC reads
                        // the command arguments back from these properties.
                        GPUOC2_Freq = 0;
                        GPUMOC2_Freq = 0;
                        SetGPUOC("1");
                    }
                    else
                    {
                        GPUOC_Freq = 0;
                        GPUMOC_Freq = 0;
                        SetGPUOC("0");
                    }

                    // The icon is cleared only when both cards have zero core and memory offsets;
                    // turning off one card leaves the icon alone if the other still has an offset.
                    if (GPUOC_Freq == 0 && GPUOC2_Freq == 0 && GPUMOC_Freq == 0 && GPUMOC2_Freq == 0)
                    {
                        SetWMI.UpdateGPUOCIcon(0);
                    }
                    // Makes the next poll re-read the gauge maximums, since the full scale depends
                    // on the applied offset.
                    updateOCMaxUI= true;
                }
                else
                {
                    Warnings warn = new Warnings();
                    // The dialog is scaled with the same ratios as the main window.
                    warn.Width = warn.Width / rateW / 2;
                    warn.Height = warn.Height / rateH / 2;
                    warn.BTN_Cancel.Click += BTN_Cancel_Click;
                    warn.BTN_OK.Click += BTN_OK_Click;
                    warn.ShowDialog();
                }
            }
            else
            {
                show_ACWarning();
            }
        }
        /// <summary>
        /// Shows the Warnings dialog with only Cancel visible and the localized AC-power text.
        /// </summary>
        private void show_ACWarning()
        {
            Warnings warn = new Warnings();
            warn.Width = warn.Width / rateW / 2;
            warn.Height = warn.Height / rateH / 2;
            warn.BTN_Cancel.Click += BTN_Cancel_Click;
            warn.Text_tag.Text = warning_tag;
            warn.BTN_OK.Visibility = Visibility.Hidden;
            warn.ShowDialog();
        }
        /// <summary>
        /// Confirm handler for the save dialog. Power is checked again because it may have changed
        /// while the dialog was open. The offsets are the slider values when ON is checked and 0
        /// otherwise; they are stored for the current card and then applied.
        /// </summary>
        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {

            PowerLineStatus sta = SystemParameters.PowerLineStatus;
            if (sta == PowerLineStatus.Online)
            {
                int inc = 0;
                int mem_inc = 0;
                if (BTN_ON.IsChecked == true)
                {
                    // Slider values are doubles and are truncated to whole MHz by the casts.
                    inc = (int)SL_Increment.Value;
                    mem_inc = (int)SL_Increment_M.Value;
                }
                if (GPU_Item_Curr.Content.ToString().Contains("2"))
                {
                    GPUOC2_Freq = inc;
                    GPUMOC2_Freq = mem_inc;
                    SetGPUOC("1");
                }
                else
                {
                    GPUOC_Freq = inc;
                    GPUMOC_Freq = mem_inc;
                    SetGPUOC("0");
                }
                // The icon shows on when any of the four stored offsets is nonzero.
                if (GPUOC_Freq == 0 && GPUOC2_Freq == 0 && GPUMOC_Freq == 0 && GPUMOC2_Freq == 0)
                {
                    SetWMI.UpdateGPUOCIcon(0);
                }
                else
                {
                    SetWMI.UpdateGPUOCIcon(1);
                }
                updateOCMaxUI = true;
            }
            else
            {
                show_ACWarning();
            }
        }
        /// <summary>
        /// Builds the gpuoccontrol.exe argument as card_core_memory from the stored registry
        /// values. For example, card "0" with 100 and 200 gives "0_100_200". The card index is
        /// tested with Contains("1"), so any other text sends the first card's values.
        /// </summary>
        private void SetGPUOC(String number)
        {
            string inc = "0";
            string OC_M_V = "0";
            if (number.Contains("1"))
            { 
                inc = GPUOC2_Freq.ToString();
                OC_M_V = GPUMOC2_Freq.ToString();
            }
            else
            {
                inc = GPUOC_Freq.ToString();
                OC_M_V = GPUMOC_Freq.ToString();
            }
            string command = number + "_" + inc + "_" + OC_M_V;
            SetWMI.FileExec("gpuoccontrol.exe", command);
        }
        public int GPUOC_Freq
        {
            get
            {
                // Values are stored as strings under HKCU\Software\hotkey, one per card and clock.
                // The "0" default covers a missing value; if the key itself is absent,
                // Registry.GetValue returns null, which reads as "0" too. Convert.ToInt16 limits
                // stored values to -32768..32767.
                string ret = (Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUOC_Freq", "0") ?? "0").ToString();
                return Convert.ToInt16(ret);
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUOC_Freq", value.ToString());
            }
        }
        /// <summary>
        /// Same storage and limits as GPUOC_Freq, for the second card's core offset.
        /// </summary>
        public int GPUOC2_Freq
        {
            get
            {
                string ret = (Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUOC2_Freq", "0") ?? "0").ToString();
                return Convert.ToInt16(ret);
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUOC2_Freq", value.ToString());
            }
        }

        /// <summary>
        /// Same storage and limits as GPUOC_Freq, for the first card's memory offset.
        /// </summary>
        public int GPUMOC_Freq
        {
            get
            {
                string ret = (Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUMOC_Freq", "0") ?? "0").ToString();
                return Convert.ToInt16(ret);
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUMOC_Freq", value.ToString());
            }
        }
        /// <summary>
        /// Same storage and limits as GPUOC_Freq, for the second card's memory offset.
        /// </summary>
        public int GPUMOC2_Freq
        {
            get
            {
                string ret = (Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUMOC2_Freq", "0") ?? "0").ToString();
                return Convert.ToInt16(ret);
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUMOC2_Freq", value.ToString());
            }
        }

        /// <summary>
        /// Attached to the dialogs' Cancel button; it changes no state here.
        /// </summary>
        private void BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            return;
        }

        /// <summary>
        /// SystemEvents raises this event off the UI thread, so the work is queued onto the
        /// window's Dispatcher before any control is touched.
        /// </summary>
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(delegate ()
            {
                // On a power-source change, going to AC re-checks the driver limit and restores
                // the toggles from the registry; going to battery forces OFF, zeroes both sliders,
                // and hides save.
                if (e.Mode == PowerModes.StatusChange)
                {
                    PowerLineStatus sta = SystemParameters.PowerLineStatus;
                    if (sta == PowerLineStatus.Online)
                    {
                        BTN_save.Visibility = Visibility.Visible;
                        int isEnable = Get_GPU_Overclock_rangeMax();  //Maintain the same status as initial state about GPUOC_UI Button when changing ac status
                        if (isEnable == 0)
                        {
                            GPUOCmax_fail(2);
                        }
                        else
                        {
                            // The toggle is set to OFF only when neither card has a stored core
                            // offset; otherwise ON is shown with the current card's stored values.
                            if (GPUOC_Freq == 0 && GPUOC2_Freq == 0)
                            {
                                BTN_OFF.IsChecked = true;
                                grid_inc.IsEnabled = false;
                                SL_Increment.Value = 0;
                            }
                            else
                            {
                                BTN_ON.IsChecked = true;
                                grid_inc.IsEnabled = true;
                                if (GPU_Item_Curr.Content.ToString().Contains("2"))
                                {
                                    SL_Increment.Value = GPUOC2_Freq;
                                    SL_Increment_M.Value = GPUMOC2_Freq;
                                }
                                else
                                {
                                    SL_Increment.Value = GPUOC_Freq;
                                    SL_Increment_M.Value = GPUMOC_Freq;
                                }
                            }
                        }
                    }
                    else
                    {
                        BTN_save.Visibility = Visibility.Hidden;
                        BTN_OFF.IsChecked = true;
                        grid_inc.IsEnabled = false;
                        SL_Increment.Value = 0;
                        SL_Increment_M.Value = 0;
                    }
                }
                // Suspend and resume close the window, so a fresh one is opened later and it
                // re-reads the hardware from scratch.
                if (e.Mode == PowerModes.Suspend || e.Mode == PowerModes.Resume)
                {
                    Close();
                }
            }));
        }

        /// <summary>
        /// Locks the page when the driver reports no overclock range; the argument is only logged:
        /// 0 comes from UpdatePageUI and 2 from a power change. The ON or OFF toggle is still set
        /// to reflect the first card's stored offsets, then disabled, so it shows state but cannot
        /// be changed.
        /// </summary>
        private void GPUOCmax_fail(int data)
        {
            outlog.WriteEntry("GPUOCmaxfail=" + data.ToString());
            BTN_ON.IsEnabled = false;
            if (GPUOC_Freq != 0 && GPUMOC_Freq != 0)
            {
                BTN_ON.IsChecked = true;
            }
            else
            {
                BTN_OFF.IsChecked = true;
            }

            BTN_OFF.IsEnabled = false;
            GPU_Inc.IsEnabled = false;
            grid_inc.IsEnabled = false;
            SL_Increment.Value = 0;
            SL_Increment_M.Value = 0;
            BTN_save.Visibility = Visibility.Hidden;
            grid_tip.Visibility = Visibility.Visible;
            grid_tip.ToolTip = "GPU Overclock UI is disable due to\ninterface problem with graphics driver.";
        }

        /// <summary>
        /// Unlocks the page and loads the driver's current core and memory offsets into the toggles
        /// and sliders. It writes those offsets into the first card's registry values, whichever
        /// card is selected.
        /// </summary>
        private void GPUOCmax_pass()
        {
            outlog.WriteEntry("GPUOCmaxpass=" + GPUOCmax.ToString());
            BTN_ON.IsEnabled = true;
            BTN_OFF.IsEnabled = true;
            GPU_Inc.IsEnabled = true;
            int curOC = Get_GPU_Overclock_range();
            int curMOC = Get_Memory_range();
            if (curOC != 0)
            {
                BTN_ON.IsChecked = true;
                SL_Increment.Value = curOC;
                SL_Increment_M.Value = curMOC;
                grid_inc.IsEnabled = true;
            }
            else
            {
                BTN_OFF.IsChecked = true;
                SL_Increment.Value = 0;
                SL_Increment_M.Value = 0;
                grid_inc.IsEnabled = false;
            }
            GPUOC_Freq = curOC;
            GPUMOC_Freq = curMOC;
            BTN_save.Visibility = Visibility.Visible;
            grid_tip.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// On battery, an ON selection is reverted to OFF and the power warning shown, so
        /// overclocking can't be chosen while unplugged; on AC it returns without changes.
        /// </summary>
        private void Update_ACstatus()
        {
            if (SystemParameters.PowerLineStatus == PowerLineStatus.Online)
            {
                return;
            }
            if (BTN_ON.IsChecked == true)
            {
                BTN_OFF.IsChecked = true;
                grid_inc.IsEnabled = false;
                show_ACWarning();
            }
        }

        /// <summary>
        /// Checking OFF resets the core slider to 0 and locks the slider grid; the memory slider
        /// value is left as it was.
        /// </summary>
        private void BTN_OFF_Click(object sender, RoutedEventArgs e)
        {
            if (BTN_OFF.IsChecked == true)
            {
                SL_Increment.Value = 0;
                SL_Increment.Minimum = 0;
                grid_inc.IsEnabled = false;
                Update_ACstatus();
            }



        }


        /// <summary>
        /// Checking ON loads the stored offsets of the shown card into the sliders. Here a label
        /// containing "1" selects the first card's values, and anything else the second card's.
        /// </summary>
        private void BTN_ON_Click(object sender, RoutedEventArgs e)
        {
            if (BTN_ON.IsChecked == true)
            {
                if ((GPU_Item_Curr.Content.ToString().Contains("1")))
                {
                    SL_Increment.Value = GPUOC_Freq;
                    SL_Increment_M.Value = GPUMOC_Freq;
                }
                else
                {
                    SL_Increment.Value = GPUOC2_Freq;
                    SL_Increment_M.Value = GPUMOC2_Freq;
                }
                grid_inc.IsEnabled = true;
                Update_ACstatus();
            }
        }

        /// <summary>
        /// Lets the custom title bar drag the borderless window.
        /// </summary>
        private void TaskBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Swaps the two cards' names and item labels between the button and the current display,
        /// clears the page, then selects the new card in the DLL. The timer is restarted only by
        /// UpdatePageUI, so it stays stopped when Set_GPU_Number returns nonzero.
        /// </summary>
        private void BTN_SelectCard_Click(object sender, RoutedEventArgs e)
        {
            string tmp = "";
            Read_timer.Stop();
            tmp = BTN_SelectCard.Content.ToString();
            BTN_SelectCard.Content = GPU_Name.Content;
            GPU_Name.Content = tmp;

            tmp = GPU_Item_btn.Content.ToString();
            GPU_Item_btn.Content = GPU_Item_Curr.Content;
            GPU_Item_Curr.Content = tmp;
            // Clearing first zeroes the value labels, so UpdatePageUI sees every new reading as a
            // change and re-targets each arc.
            ClearPageUI();
            if ((GPU_Item_Curr.Content.ToString().Contains("2")))
            {
                int hr = Set_GPU_Number(1);
                if (hr == 0)
                {
                    UpdatePageUI();
                }
            }
            else
            {
                int hr = Set_GPU_Number(0);
                if (hr == 0)
                {
                    UpdatePageUI();
                }

            }

        }
        /// <summary>
        /// Zeroes the displayed values and shows OFF. The arcs' EndAngle is not reset, so the next
        /// animation starts from wherever each arc currently is.
        /// </summary>
        private void ClearPageUI()
        {
            freq_new = 0;
            GPU_freq_v.Content = 0;
            GPU_max.Content = 0;
            GPU_boost_v.Content = 0;

            freq_M_new = 0;
            memory_freq_v.Content = 0;
            M_max.Content = 0;
            memory_boost_v.Content = 0;

            Temp_v.Content = 0;

            BTN_OFF.IsChecked = true;
            grid_inc.IsEnabled = false;
            SL_Increment.Minimum = 0;
            SL_Increment.Value = 0;
        }
        /// <summary>
        /// Reads the selected card's limits and current values into the gauges and sliders, sets
        /// the toggles by power state and existing offsets, then (re)wires the power event and
        /// starts the timer. It is called at startup and after each card switch.
        /// </summary>
        private void UpdatePageUI()
        {

            int curOC = Get_GPU_Overclock_range();
            int boost_cl = Get_GPU_Boost_Clock();
            GPU_boost_v.Content = boost_cl.ToString();

            GPUOCmax = Get_GPU_Overclock_rangeMax();
            // The core full scale uses the offset applied now, so the gauge's top value tracks the
            // current overclock.
            GPUfreqfull = boost_cl + curOC;
            GPU_max.Content = GPUfreqfull.ToString();

            freq_new = Get_GPU_Graphics_Clock();
            // Same change test as the timer poll, so the arc animates only when the reading
            // differs from the label.
            if (Convert.ToInt16(GPU_freq_v.Content) != freq_new)
            {
                updateFreqUI = true;
                Update_freq_ui(freq_new);
                GPU_freq_v.Content = freq_new;
            }

            int curMOC = Get_Memory_range();
            MemoryOCmax = Get_Memory_range_max();
            MemoryFreqFull = Get_Memory_OC_max();
            M_max.Content = MemoryFreqFull.ToString();
            memory_boost_v.Content = Get_GPU_Memory_boost();
            freq_M_new = Get_GPU_Memory_Clock();
            if (Convert.ToInt16(memory_freq_v.Content) != freq_M_new)
            {
                updateMemoryFreqUI = true;
                memory_freq_v.Content = freq_M_new;
                // As in the timer, the label keeps the raw clock while the arc target is capped at
                // MemoryFreqFull.
                if (MemoryFreqFull < freq_M_new)
                {
                    freq_M_new = MemoryFreqFull;
                }
                Update_Memoryfreq_ui(freq_M_new);
            }

            // The temperature full scale must be read before Update_Temp_ui, which divides by it.
            GPUTempFull = Get_GPU_defaultMaxTemp();
            Temp_new = Get_GPU_Temp();
            if (Convert.ToInt16(Temp_v.Content) != Temp_new)
            {
                updateTempUI = true;
                Temp_v.Content = Temp_new.ToString();
                Update_Temp_ui(Temp_new);
            }

            // Slider bounds come from the driver's maximums; they are set before Value so stored
            // values are not cut to earlier bounds.
            SL_Increment.Maximum = GPUOCmax;
            SL_Increment.Minimum = 0;
            SL_Increment_M.Maximum = MemoryOCmax;
            SL_Increment_M.Minimum = 0;
            PowerLineStatus sta = SystemParameters.PowerLineStatus;
            if (sta == PowerLineStatus.Online)
            {
                if (GPUOCmax == 0)
                {
                    GPUOCmax_fail(0);
                }
                else
                {
                    // OFF is shown only when both the core and the memory offsets reported by the
                    // driver are zero.
                    if (curOC == 0 && curMOC == 0)
                    {
                        BTN_OFF.IsChecked = true;
                        grid_inc.IsEnabled = false;
                        SL_Increment.Minimum = 0;
                        SL_Increment.Value = 0;
                        SL_Increment_M.Minimum = 0;
                        SL_Increment_M.Value = 0;
                    }
                    else
                    {
                        BTN_ON.IsChecked = true;
                        grid_inc.IsEnabled = true;
                        SL_Increment.Value = curOC;
                        SL_Increment_M.Value = curMOC;
                    }
                    BTN_save.Visibility = Visibility.Visible;
                }
            }
            else
            {
                BTN_OFF.IsChecked = true;
                grid_inc.IsEnabled = false;
                SL_Increment.Minimum = 0;
                SL_Increment.Value = 0;
                SL_Increment_M.Minimum = 0;
                SL_Increment_M.Value = 0;
                BTN_save.Visibility = Visibility.Hidden;
            }
            // The handler is removed before it is added because this method runs again on each
            // card switch; without the removal, each call would add another subscription.
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            Read_timer.Interval = TimeSpan.FromMilliseconds(100);
            // The same remove-then-add pattern keeps a single Tick handler across repeated calls.
            Read_timer.Tick -= Read_timer_Tick;
            Read_timer.Tick += Read_timer_Tick;
            Read_timer.Start();

        }


        #region DLL_Import
        /// <summary>
        /// Native entry points in NVGPU_DLL.dll, resolved on first call; most return plain ints,
        /// with 0 from InitGPU_API and Set_GPU_Number treated as success by the callers.
        /// </summary>
        [DllImport("NVGPU_DLL.dll")]
        public static extern int InitGPU_API();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Pstate();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_LF();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_setF();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Volt();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Temp();
        [DllImport("NVGPU_DLL.dll")]
        public static extern bool CheckGPU_Thermal();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_defaultMaxTemp();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Graphics_Clock();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Memory_Clock();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Processor_Clock();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_GPU_OVERCLOCK(bool E_Over, int OC_GPU, int OC_M, int OC_V);
        [DllImport("NVGPU_DLL.dll")]
        public static extern void Get_GPU_Max_Clock();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Boost_Clock();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Base_Clock();
        [DllImport("NVGPU_DLL.dll")]
        public static extern bool Get_GPU_ALLInfo();

        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Pstate_Freq(int LevelIndex, int modeIndex);
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Overclock_range();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Overclock_Max();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Overclock_rangeMax();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_Memory_range();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_Memory_range_max();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_Memory_OC_max();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Memory_boost();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Memory_base();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_Volt_range();
        /// <summary>
        /// Returns a pointer to a native UTF-16 string; callers copy it with
        /// Marshal.PtrToStringUni.
        /// </summary>
        [DllImport("NVGPU_DLL.dll")]
        public static extern System.IntPtr Get_GPU_name();
        [DllImport("NVGPU_DLL.dll")]
        public static extern System.IntPtr Get_GPU_name2();
        [DllImport("NVGPU_DLL.dll")]
        public static extern void CloseGPU_API();
        [DllImport("NVGPU_DLL.dll")]
        public static extern bool run_ReadOCinfo();

        /// <summary>
        /// Selects which card later Get_ calls read; callers pass 0 for the first card and 1 for
        /// the second.
        /// </summary>
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_GPU_Number(int number);

        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_TotalNumber();

        /// <summary>
        /// Win32 ini reader: it copies the value of key in section, or def when absent, into retStr
        /// up to bufferSize characters, and returns the number of characters copied.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section,
                                                string key, string def, StringBuilder retStr,
                                                int bufferSize, string filePath);
        #endregion
    }
}
