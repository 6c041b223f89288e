/*
 * Runs a WPF window that shows live processor and memory readings on three dial gauges and lets
 * the user change processor power limits, core and cache ratios, voltage settings and the memory
 * profile. Startup waits for a Windows service to run, then loads the tuning control list, reads
 * firmware defaults and memory profile bytes through the GARNELIA_GET WMI method GetXMP, and fills
 * the sliders; SL_Init stays false until then so filling them marks nothing as changed. Slider and
 * button handlers compare the screen with the Active_ snapshot fields and set change_ flags, and
 * Read_timer uses those flags to enable Save. Saving the processor page tunes only the flagged
 * controls, writes one byte package holding all processor settings through the WMI method Package2
 * and reloads the UI; saving the memory page sets the profile and forces an immediate restart.
 * Read_timer alternates one sampling tick with nine animation ticks that ease each gauge arc
 * toward its new angle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CPU_DRAM_OC.Model;
using Intel.Overclocking.SDK.Monitoring;
using Intel.Overclocking.SDK.Tuning;
using Microsoft.Win32;

namespace CPU_DRAM_OC
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads one key from an INI file into retStr, up to bufferSize characters; when the key or
        /// section is absent the def string is copied in instead, which is how "null" reaches the
        /// callers in this class.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);

        /// <summary>
        /// Fills the byte buffer with every key=value line of a section, each ending in a null
        /// character and the whole list ending in two; ReadOEM decodes and splits on those nulls.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpszReturnBuffer, int bufferSize, string filePath);

        #region initial variables
        /// <summary>
        /// Memory module details gathered by GetMemoryInfo from Win32_PhysicalMemory; in this class
        /// only Capacity, Manufacturer and Speed are filled.
        /// </summary>
        public struct GarneliaMemory
        {
            /// <summary>
            /// Total of all counted modules in megabytes; Read_timer_Tick updates the memory-use
            /// bars only when this is above zero, since it divides by it.
            /// </summary>
            public ulong Capacity;
            public string Manufacturer;
            public string SerialNumber;
            public string ConfiguredClockSpeed;
            public string PartNumber;
            /// <summary>
            /// Highest Speed value among the counted modules; Update_InfoUI falls back to it for
            /// the memory dial's full scale when the memory frequency monitor is absent.
            /// </summary>
            public int Speed;
        }
        
        /// <summary>
        /// Decoded copy of the byte block returned by the GetXMP WMI method, filled in
        /// UpdateMemorySetUI.
        /// </summary>
        public struct MemoryData
        {
            /// <summary>
            /// Read from bytes 0 and 1 of the GetXMP block; WriteWMI_package2 writes nothing when
            /// this equals 1.
            /// </summary>
            public ushort version;
            public ushort Voltage_Unit;
            public ushort Memory_Current_Voltage;
            public ushort Memory_Default_Voltage;
            public ushort[] Memory_Voltage_Support_Value;            
            /// <summary>
            /// Created with four entries in UpdateMemorySetUI and read from blocks starting at
            /// bytes 48, 80, 112 and 144; entry 0 feeds the read-only first column, entry 1 the
            /// editable custom boxes, entries 2 and 3 the XMP1 and XMP2 columns.
            /// </summary>
            public XMP[] Memory_XMP_Profile;
        }
        
        /// <summary>
        /// One set of memory timings, each taken from a little-endian 16-bit pair in the GetXMP
        /// bytes, in the field order listed here at two bytes apart.
        /// </summary>
        public struct XMP
        {
            public uint tCL;
            /// <summary>
            /// One value serves both tRCD and tRP; it is shown in the tRCD boxes.
            /// </summary>
            public uint tRCD_tRP;
            public uint tRAS;
            public uint tCWL;
            public uint tFAW;
            public uint tREFI;
            public uint tRFC;
            public uint tRRD;
            public uint tRTP;
            public uint tWR;
            public uint tWTR;
        }
        
        
        /// <summary>
        /// Helper used to run Lodctr at startup and to pass an icon state in Check_OC_ON_OFF.
        /// </summary>
        private WMIEvent SetWMI;
        /// <summary>
        /// Window size as set by the XAML, kept before FitWindowSize changes Width and Height so
        /// the scaling always starts from these unscaled numbers.
        /// </summary>
        private double _dbRawWidth;
        private double _dbRawHeight;
        /// <summary>
        /// Controls reported by the tuning library, looked up by numeric Id everywhere below and
        /// reloaded after tuning writes, because Set_TuningID can only tune an Id that is present
        /// in this list.
        /// </summary>
        public List<ClientTuningControl> TuningControls { get; set; }
        /// <summary>
        /// Service details; entry 0's Data is shown as the processor name, which ReadOEM also
        /// matches against the RATIO section of custom.ini.
        /// </summary>
        public List<ServiceInfoData> ServiceInfo { get; set; }
        private ServiceInfo serviceInfo;


        /// <summary>
        /// Gauge angles run from -127 to 127; each _old value holds where an animation starts and
        /// each _new value where it ends, for the frequency, memory (_M) and temperature (_T) arcs.
        /// </summary>
        private double angle_old = 0f;
        private double angle_new = 0f;

        private double angle_old_M = 0f;
        private double angle_new_M = 0f;

        private double angle_old_T = 0f;
        private double angle_new_T = 0f;

        /// <summary>
        /// Last colours applied to each arc, written by the three colour methods; these starting
        /// numbers only hold until the first colour update.
        /// </summary>
        private byte r_old = 36;
        private byte g_old = 255;
        private byte b_old = 0;

        private byte Mr_old = 36;
        private byte Mg_old = 255;
        private byte Mb_old = 0;

        private byte Tr_old = 120;
        private byte Tg_old = 225;
        private byte Tb_old = 211;


        /// <summary>
        /// Latest readings as whole numbers, from which the target angles are worked out.
        /// </summary>
        int freq_new = 0;
        int freq_M_new = 0;
        int Temp_new = 0;

        /// <summary>
        /// Full-scale values of the three dials: frequency from Update_InfoUI, memory from the
        /// monitor's maximum or the fastest module speed, temperature from the monitor maximum plus
        /// 20.
        /// </summary>
        int GPUfreqfull = 0;
        int MemoryFreqFull = 0;
        int GPUTempFull = 0;

        /// <summary>
        /// Position within one Read_timer cycle: 0 or 11 means a sampling tick, 2 to 10 means an
        /// animation tick.
        /// </summary>
        int timer_count = 0;
        /// <summary>
        /// Starts at 6 so the first sampling pass reads the temperature; after that the temperature
        /// is read on every sixth sampling pass.
        /// </summary>
        int timer_temp = 6;

        /// <summary>
        /// Set when a new reading moves a dial; the animation clears it once the arc reaches its
        /// target.
        /// </summary>
        bool updateFreqUI = false;
        bool updateMemoryFreqUI = false;
        bool updateTempUI = false;
        /// <summary>
        /// False while code fills the sliders, so their ValueChanged handlers neither set change
        /// flags nor push neighbouring sliders; true once the window is ready for input.
        /// </summary>
        private bool SL_Init = false;

        /// <summary>
        /// Drives sampling and gauge animation every 100 ms once Update_InfoUI starts it.
        /// </summary>
        private DispatcherTimer Read_timer = new DispatcherTimer();
        /// <summary>
        /// Polls the service state until it is running; see checkService_Tick.
        /// </summary>
        private DispatcherTimer checkService = new DispatcherTimer();
        /// <summary>
        /// Shown from the constructor until the service is found; BTN_OK_Click makes a new one
        /// because a closed WPF window cannot be shown again.
        /// </summary>
        private LoadingWindow loadingW = new LoadingWindow();

        /// <summary>
        /// Each flag marks that its slider no longer equals the matching Active_ value; Set_CPUOC
        /// tunes only flagged settings and Read_timer_Tick enables Save while any flag is set on
        /// the processor page.
        /// </summary>
        private bool change_PL1 = false;
        private bool change_PLTime = false;
        private bool change_PL2 = false;
        private bool change_VR = false;
        private bool change_R1 = false;
        private bool change_R2 = false;
        private bool change_R3 = false;
        private bool change_R4 = false;
        private bool change_CR = false;
        /// <summary>
        /// Memory-page counterpart of the processor change flags; it alone decides Save on that
        /// page.
        /// </summary>
        private bool change_profile = false;
        private bool change_CPUVoltage = false;
        private bool service_running = false;

        /// <summary>
        /// Snapshot of the settings as they were loaded, which the handlers compare with the
        /// sliders to decide whether anything differs from what is active.
        /// </summary>
        private int Active_profile;
        /// <summary>
        /// True when Update_CPUsetUI found tuning Id 88 present; the voltage mode buttons compare
        /// their state with it.
        /// </summary>
        private bool Active_CPUVoltage_OverrideMode = false;
        private double Active_PL1;
        private double Active_PLTime;
        private double Active_PL2;
        private bool Active_PL2_EN;
        /// <summary>
        /// Holds -1 when the VR control was loaded with its marker value; SL_VRlimit_ValueChanged
        /// then ignores slider moves and check_VRAuto_Click alone decides the change flag.
        /// </summary>
        private double Active_VR;
        private double Active_R1;
        private double Active_R2;
        private double Active_R3;
        private double Active_R4;
        private double Active_CR;
        private double Active_CPUoffset;
        private double Active_CPUoverride_offset;
        private double Active_CPUoverride;

        /// <summary>
        /// Raw firmware defaults from GetPL1PL2_Default; the two power limits are scaled by 1000
        /// relative to the slider values, and the offset is a 16-bit value whose upper half
        /// Update_CPUsetUI reads as negative.
        /// </summary>
        private uint Pl1_Default;
        private uint Pl2_Default;
        private uint VoltOffset_Default;

        /// <summary>
        /// Set by ReadOEM when the CRO key is "0"; SL_ratio1_ValueChanged then copies ratio 1 into
        /// the cache ratio slider.
        /// </summary>
        private bool Sync_CacheRatio = false;
        private TuningInfo tuningInfo;
        /// <summary>
        /// Tuning library instance; every tuning write in this class goes through its Tune method.
        /// </summary>
        public ITuningLibrary SetTuning;

        /// <summary>
        /// Message for show_ACWarning; LoadMultiLang replaces it with the text from the language
        /// file.
        /// </summary>
        string warning_tag = "Please plug in the power.";
        private readonly ProfileInfo profileInfo;

        private ClientMonitor selectedMonitor;
        private string selectedMonitorValue;
        /// <summary>
        /// Source of live readings; Read_timer_Tick asks it for values by numeric monitor Id.
        /// </summary>
        private MonitorInfo monitor;
        public List<ClientMonitor> MonitorControls { get; set; }

        GarneliaMemory MyGarneliaMemory;
        /// <summary>
        /// Processor-time and available-memory counters created in init_xtu and sampled by
        /// Read_timer_Tick.
        /// </summary>
        PerformanceCounter cpuCounter;
        PerformanceCounter ramCounter;
        private static EventLog outlog = new EventLog();
        /// <summary>
        /// Set from bits 23 and 24 of the WMI122 registry value in Check_CPUOC_XMP_Support,
        /// together with the visibility of the two page buttons.
        /// </summary>
        public bool CPU_OC_Support = false;
        public bool XMP_Support = false;

        public MemoryData myMemoryData;

        /// <summary>
        /// Whether the settings page is out; the two page button handlers use it to choose between
        /// showing the page, switching it, or hiding it.
        /// </summary>
        private bool page_isShow;
        /// <summary>
        /// Memory ratio values from tuning Id 19; a slice of it fills box_ratio depending on the
        /// reference clock.
        /// </summary>
        private List<decimal> ratio_SupportList = new List<decimal>();
        #endregion

        /// <summary>
        /// Prompt strings; Lang_tag1 is read as the prefix when LoadMultiLang builds its keys.
        /// </summary>
        string _RestartNow = "";
        string _rebootMsg = "";
        string Lang_tag1 = "";
        string _later = "";

        public MainWindow()
        {
            // The loading window goes up first and stays while checkService waits for the service.
            loadingW.Show();

            InitializeComponent();
            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log = "OutLog";

            // Writes to BTN_quit and BTN_save, so it must follow InitializeComponent.
            LoadMultiLang();
            
            SetWMI = new WMIEvent();
            // Runs before init_xtu creates the performance counters that depend on this data.
            SetWMI.FileExec("Lodctr", "/r");//reset Performance counter data

            // WMI122 is read as text and parsed; a value that is absent or not a number leaves
            // flag at 0.
            string wmi122 = Convert.ToString(Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "WMI122", "0"));
            int flag;
            int.TryParse(wmi122, out flag);
            // Bits 23 and 24 are the same ones Check_CPUOC_XMP_Support tests for the processor and
            // memory pages; with neither set there is nothing to show, so both windows close and
            // setup stops. Example: 0x800000 has bit 23 set and passes.
            if (((flag >> 23) & 0x01) == 0 && ((flag >> 24) & 0x01) == 0)
            {
                loadingW.Close();
                Close();
                return;
            }

            // Must be captured before FitWindowSize, which divides these values.
            _dbRawWidth = Width;
            _dbRawHeight = Height;
            FitWindowSize();
            // Stays hidden until checkService_Tick sees the service running.
            this.Visibility = Visibility.Hidden;

            // First check after 100 ms; checkService_Tick widens the interval to one second after
            // its first run.
            checkService.Interval = TimeSpan.FromMilliseconds(100);
            checkService.Tick += checkService_Tick;
            checkService.Start();
            
        }

        /// <summary>
        /// Each tick reads the service status; while it is not running the check repeats every
        /// second. Once running, the timer stops and setup runs in a fixed order: init_xtu builds
        /// the tuning list every later step reads, GetPL1PL2_Default supplies the firmware defaults
        /// Update_CPUsetUI may show, then the memory page and the icon state follow. SL_Init
        /// becomes true last so the slider values set along the way raise no change flags.
        /// </summary>
        void checkService_Tick(object sender, EventArgs e)
        {
            ServiceController service = new ServiceController
            {
                ServiceName = "XTU3SERVICE"
            };

            if (service.Status == ServiceControllerStatus.Running)
            {
                checkService.Stop();
                service_running = true;
                this.Visibility = Visibility.Visible;
                init_xtu();
                loadingW.Close();
                GetPL1PL2_Default();
                Update_CPUsetUI(false);
                UpdateMemorySetUI();
                Check_OC_ON_OFF();
                SL_Init = true;
            }
            service.Dispose();
            checkService.Interval = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Shows or hides the processor and memory page buttons from the registry bits once the
        /// window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Check_CPUOC_XMP_Support();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Creates the counters Read_timer samples and takes the tuning library instance used for
        /// all writes, then loads everything the dials need.
        /// </summary>
        void init_xtu()
        {
            InitializeComponent();
            InitialiseCPUCounter();
            InitializeRAMCounter();

            SetTuning = TuningLibrary.Instance;
            
            Loaded_xtu();
        }
        /// <summary>
        /// Loads the service info, tuning controls, memory modules and available monitors in that
        /// order, then fills the dials with Update_InfoUI, which needs both lists and the module
        /// speed.
        /// </summary>
        private void Loaded_xtu()
        {
            serviceInfo = new ServiceInfo();
            ServiceInfo = serviceInfo.GetServiceInfoList();
            // Needs at least one entry; entry 0 is shown as the processor name.
            CPU_name.Content = ServiceInfo[0].Data;

            #region GetTuning
            tuningInfo = new TuningInfo();
            TuningControls = tuningInfo.GetAvailableControls();
            TuningControls.ForEach(data =>
            {
            });
            #endregion

            GetMemoryInfo();

            monitor = new MonitorInfo();
            MonitorControls = monitor.GetAvailableMonitors();

            Update_InfoUI();


        }


        /// <summary>
        /// Works out the dial scales and places two markers on the frequency dial from tuning
        /// values, then hooks the power event and starts Read_timer. Id 0 gives a ratio and Id 1 a
        /// per-ratio multiplier; Id 29 gives ratio 1's default and active value. Any of these Ids
        /// that is absent leaves its value at 0.
        /// </summary>
        private void Update_InfoUI()
        {
            decimal CorePerformance;
            CorePerformance = 0;


            decimal iRatio;
            iRatio = 0;

            decimal MaxAllowRatio;
            MaxAllowRatio = 0;

            decimal MaxCpuRatio;
            MaxCpuRatio = 0;

            int max_GPU_WithBoostCurve = 0;
            int Show_sys_freq_max = 0;
            int Show_turbo_freq_max = 0;

            if (TuningControls.Find(x => x.Id == 0) != null)
            {
                MaxCpuRatio = TuningControls.Find(x => x.Id == 0).ActiveValue;
                
            }
            if (TuningControls.Find(x => x.Id == 1) != null)
            {
                CorePerformance = TuningControls.Find(x => x.Id == 1).ActiveValue;
            }

            if(TuningControls.Find(x => x.Id == 29) != null)
            {
                decimal max = Convert.ToInt16(TuningControls.Find(x => x.Id == 29).GetMaxPossibleValue());
                MaxAllowRatio = Convert.ToInt16(TuningControls.Find(x => x.Id == 29).DefaultValue);
                iRatio = Convert.ToInt16(TuningControls.Find(x => x.Id == 29).ActiveValue);            
           }
            

            // Example: multiplier 100 and ratio 44 give 4400 for t_sys_max.
            Show_sys_freq_max = (int)Math.Round(CorePerformance * MaxCpuRatio, 0);
            t_sys_max.Text = Show_sys_freq_max.ToString();

            Show_turbo_freq_max = (int)Math.Round(CorePerformance * MaxAllowRatio);
            t_turbo_max.Text = Show_turbo_freq_max.ToString();

            // Full scale is the multiplier times the larger of the active and default ratio 1, so
            // raising ratio 1 widens the dial. Example: active 47, default 45 and multiplier 100
            // give 4700.
            if (iRatio >= MaxAllowRatio)
            {
                max_GPU_WithBoostCurve = (int)Math.Round(CorePerformance * iRatio);
            }
            else
            {
                max_GPU_WithBoostCurve = (int)Math.Round(CorePerformance * MaxAllowRatio);
            }
            GPUfreqfull = max_GPU_WithBoostCurve;
            GPU_max.Content = GPUfreqfull.ToString();
            // Each of the 254 steps of the -127 to 127 arc stands for this much frequency, rounded
            // to one decimal. Example: 4700 / 254 = 18.50.
            double freq_oneUnit = Math.Round(GPUfreqfull / 254d, 1);
            if (freq_oneUnit == 0)
            {
                angle_new = 0;
            }
            else
            {
                // Example: 4400 / 18.5 = 237.8, rounded to 238, minus 127 puts the marker at 111
                // degrees.
                angle_new = (Math.Round(((double)(CorePerformance * MaxCpuRatio) / freq_oneUnit), 0) - 127);
            }
            RotateTransform r = new RotateTransform(angle_new);
            r = new RotateTransform(angle_new);
            this.grid_cpu_freq_max.RenderTransform = r;

            //max_GPU_OCspeed
            if (Show_turbo_freq_max < max_GPU_WithBoostCurve)
            {
                // Reached only when the active ratio 1 is above its default, since only then is
                // full scale larger than multiplier times default; Check_OC_ON_OFF reads this
                // marker's visibility.
                if (freq_oneUnit == 0)
                {
                    angle_new = 0;
                }
                else
                {
                    angle_new = (Math.Round(((double)(CorePerformance * MaxAllowRatio) / freq_oneUnit), 0) - 127);
                }
                r = new RotateTransform(angle_new);
                this.grid_cpu_turbo_max.RenderTransform = r;

                this.grid_cpu_turbo_max.Visibility = Visibility.Visible;
            }
            else
            {
                this.grid_cpu_turbo_max.Visibility = Visibility.Hidden;
            }

            decimal max_mem;

            // Memory full scale comes from monitor Id 17's Maximum when that monitor exists,
            // otherwise from the fastest module speed.
            if (MonitorControls.Find(x => x.Id == 17) != null)
            {
                decimal max = MonitorControls.Find(x => x.Id == 17).Maximum;
                MemoryFreqFull =(int)max;
            }
            else
            {
                MemoryFreqFull = MyGarneliaMemory.Speed;
            }
            M_max.Content = MemoryFreqFull.ToString();

            // Monitor 2701131777 must be in the list; its Maximum plus 20 becomes the temperature
            // full scale. Example: 100 gives 120.
            max_mem = MonitorControls.Find(x => x.Id == 2701131777).Maximum;
            GPUTempFull = (int)max_mem + 20;

            // Set_CPUOC runs this again after each save, so the handlers are taken off before they
            // are added and each stays hooked once.
            Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            Read_timer.Interval = TimeSpan.FromMilliseconds(100);
            Read_timer.Tick -= Read_timer_Tick;
            Read_timer.Tick += Read_timer_Tick;
            Read_timer.Start();
        }

        /// <summary>
        /// Fills every processor slider from the tuning controls. With LoadDefault false each
        /// slider takes the control's active value; with true it takes the default and sets the
        /// matching change flag when that differs from the active value, which is how Reset leaves
        /// something to save. A control whose Id is absent has its panel removed from the layout.
        /// Each Active_ field is read back from the slider after setting, so a value outside the
        /// slider range is recorded as WPF coerced it. ReadOEM runs last.
        /// </summary>
        private void Update_CPUsetUI(bool LoadDefault)
        {
            decimal value;
            string min;
            string max;
            bool OBOC = false;
            List<decimal> SupportedValue = new List<decimal>();
            // All flags start cleared; the default branches below set only those that differ.
            change_PL1 = false;
            change_PLTime = false;
            change_PL2 = false;
            change_R1 = false;
            change_R2 = false;
            change_R3 = false;
            change_R4 = false;
            change_CR = false;            
            change_CPUVoltage = false;
            change_VR = false;

            if (TuningControls.Find(x => x.Id == 48) != null) //max pl1
            {
                if (LoadDefault)
                {
                    // Pl1_Default is a uint, so the division drops any remainder: 45000 gives 45.
                    value = Pl1_Default / 1000;
                    if(value != TuningControls.Find(x => x.Id == 48).ActiveValue)
                    {
                        change_PL1 = true;
                    }   
                }
                else
                {
                    value = TuningControls.Find(x => x.Id == 48).ActiveValue;
                }
                   
                SupportedValue = TuningControls.Find(x => x.Id == 48).SupportedValues;
                // The step is the gap between the second and third supported values, so the list
                // needs at least three entries.
                SL_powerlimit1.TickFrequency = (double)(SupportedValue[2] - SupportedValue[1]);
                SL_powerlimit1.SmallChange = (double)(SupportedValue[2] - SupportedValue[1]);

                //OBOC mode support 79228162514264337593543950335
                SL_powerlimit1.Maximum = (double)SupportedValue[SupportedValue.Count - 2];

                int count = SupportedValue.Count();
                int index = 0;
                for (int i = 0; i < count; i++)
                {
                    // Values are compared as strings with the marker value; index keeps the last
                    // position that matched.
                    if (Convert.ToString(SupportedValue[i]) == Convert.ToString("79228162514264337593543950335"))
                    {
                        OBOC = true;
                        index = i;
                    }
                }
                if (OBOC)
                {
                    // With the marker present the first entry is skipped for the minimum, and an
                    // active value equal to the marker is shown as the firmware default instead.
                    SL_powerlimit1.Minimum = (double)SupportedValue[1];
                    if(value == SupportedValue[index])
                    {
                        SL_powerlimit1.Value = Pl1_Default / 1000;
                    }
                    else
                    {
                        SL_powerlimit1.Value = Convert.ToDouble(value);
                    }
                    
                    
                }
                else
                {
                    // Without the marker the whole list, from its first entry, bounds the slider.
                    SL_powerlimit1.Minimum = (double)SupportedValue[0];
                    SL_powerlimit1.Value = Convert.ToDouble(value);
                }

                // Read back from the slider, so a value outside its range is stored as coerced.
                Active_PL1 = SL_powerlimit1.Value;
            }
            else
            {
                SP_powerlimitset.Children.Remove(SP_powerlimit_1);
                
            }

            if (TuningControls.Find(x => x.Id == 66) != null)
            {
                if (LoadDefault)
                {
                    value = TuningControls.Find(x => x.Id == 66).DefaultValue;
                    if (value != TuningControls.Find(x => x.Id == 66).ActiveValue)
                    {
                        change_PLTime = true;
                    }
                }
                else
                {
                    value = TuningControls.Find(x => x.Id == 66).ActiveValue;
                }
                SupportedValue = TuningControls.Find(x => x.Id == 66).SupportedValues;
                // The marker is dropped so the slider covers only real values.
                List<decimal> data = new List<decimal>();
                for (int i = 0; i < SupportedValue.Count; i++)
                {
                    if (Convert.ToString(SupportedValue[i]) != Convert.ToString("79228162514264337593543950335"))
                    {
                        data.Add(SupportedValue[i]);
                    }
                }

                // This slider moves over list positions, not values: DataContext keeps the list,
                // Value is an index and powerlimittime_value shows the entry. Example: list 1, 2,
                // 4, 8 with active value 4 puts the slider at 2, so Active_PLTime holds an index.
                SL_powerlimittime.DataContext = data;
                SL_powerlimittime.Maximum = data.Count - 1;
                for (int i= 0; i< data.Count;i++)
                {
                    if(data[i] == value)
                    {
                        SL_powerlimittime.Value = i;
                        powerlimittime_value.Text = data[i].ToString();
                        Active_PLTime = SL_powerlimittime.Value;
                    }
                }

                // The end labels show the first and last real values.
                L_time.Content = data[0].ToString();
                H_time.Content = data[data.Count - 1].ToString();
            }
            else
            {
                SP_powerlimitset.Children.Remove(SP_powerlimit_time);
                
            }

            //pl2_enable
            SP_PL2.Children.Remove(SP_powerlimit2_en);
            // The PL2 enable switch was just taken out of the layout; whenever Id 49 exists PL2 is
            // shown as enabled.
            if (TuningControls.Find(x => x.Id == 49) != null)
            {
                Active_PL2_EN = true;
                BTN_PL2_EN.IsChecked = Active_PL2_EN;
                powerlimit2_value.Visibility = Visibility.Visible; 
               
                if (TuningControls.Find(x => x.Id == 47) != null)
                {
                    if (LoadDefault)
                    {
                        // Converted to decimal before dividing, so the remainder is kept: 45500
                        // gives 45.5.
                        value = Convert.ToDecimal(Pl2_Default) / 1000;
                        if (value != TuningControls.Find(x => x.Id == 47).ActiveValue)
                        {
                            change_PL2 = true;
                        }
                    }
                    else
                    {
                        value = TuningControls.Find(x => x.Id == 47).ActiveValue;
                    }
                     
                }
                else
                {
                    // Without Id 47 the slider falls back to the firmware default.
                    value = Convert.ToDecimal(Pl2_Default) / 1000;
                }
                // PL2 shares PL1's step and range.
                SL_powerlimit2.TickFrequency = SL_powerlimit1.TickFrequency;
                SL_powerlimit2.SmallChange = SL_powerlimit1.SmallChange;
                SL_powerlimit2.Minimum = SL_powerlimit1.Minimum;
                SL_powerlimit2.Maximum = SL_powerlimit1.Maximum;
                if (OBOC)
                {
                    // The marker is shown as the firmware default; Pl2_Default / 1000 here is
                    // whole-number uint division.
                    if (Convert.ToString(value) == Convert.ToString("79228162514264337593543950335"))
                    {
                        SL_powerlimit2.Value = (double)(Pl2_Default / 1000);
                    }
                    else
                    {
                        SL_powerlimit2.Value = Convert.ToDouble(value);
                    }                        
                }
                else
                {
                    SL_powerlimit2.Value = Convert.ToDouble(value);
                }
                Active_PL2 = SL_powerlimit2.Value;
            }
            else
            {
                SP_powerlimitset.Children.Remove(SP_powerlimit_2);
                
            }

            //vr limit
            if (TuningControls.Find(x => x.Id == 102) != null)
            {
                if (LoadDefault)
                {
                    value = TuningControls.Find(x => x.Id == 102).DefaultValue;
                    if (value != TuningControls.Find(x => x.Id == 102).ActiveValue)
                    {
                        change_VR = true;
                    }
                }
                else
                {
                    value = TuningControls.Find(x => x.Id == 102).ActiveValue;
                }
                
                min = TuningControls.Find(x => x.Id == 102).GetMinPossibleValue().ToString();
                max = TuningControls.Find(x => x.Id == 102).GetMaxPossibleValue().ToString();

                SupportedValue = TuningControls.Find(x => x.Id == 102).SupportedValues;
                
                // Step from the second and third entries as for PL1; the minimum also skips the
                // first entry and the maximum is the last entry.
                SL_VRlimit.TickFrequency = Convert.ToDouble(SupportedValue[2] - SupportedValue[1]);
                SL_VRlimit.SmallChange = SL_VRlimit.TickFrequency;
                SL_VRlimit.Minimum = Convert.ToDouble(SupportedValue[1]);
                SL_VRlimit.Maximum = Convert.ToDouble(SupportedValue[SupportedValue.Count - 1]);

                int count = SupportedValue.Count();
                bool Unlimit = false;
                for (int i = 0; i < count; i++)
                {
                    if (Convert.ToString(SupportedValue[i]) == Convert.ToString("79228162514264337593543950335"))
                    {
                        Unlimit = true;
                    }
                }

                // When the marker is among the supported values the Auto box is offered; an active
                // marker value checks it, parks the slider at 0 and records -1 in Active_VR.
                if (Unlimit)
                {
                    check_VRAuto.Visibility = Visibility.Visible;
                    if (Convert.ToString(value) == Convert.ToString("79228162514264337593543950335"))
                    {
                        check_VRAuto.IsChecked = true;
                        SL_VRlimit.Value = 0;
                        Active_VR = -1;
                    }
                    else
                    {
                        SL_VRlimit.Value = Convert.ToDouble(value);
                        Active_VR = SL_VRlimit.Value;
                    }
                }
                else
                {
                    check_VRAuto.Visibility = Visibility.Hidden;
                    SL_VRlimit.Value = Convert.ToDouble(value);
                    Active_VR = SL_VRlimit.Value;
                }
            }
            else
            {
                SP_CPUsetList.Children.Remove(SP_VRset);
            }



            //Core Ratio 1 (P1)
            if (TuningControls.Find(x => x.Id == 29) != null)
            {
                // Ratios 1 to 4 (Ids 29 to 32) and the cache ratio (Id 76) follow one pattern:
                // value, then range from the control's min and max passed through strings, then
                // the Active_ snapshot.
                if (LoadDefault)
                {
                    value = TuningControls.Find(x => x.Id == 29).DefaultValue;
                    if (value != TuningControls.Find(x => x.Id == 29).ActiveValue)
                    {
                        change_R1 = true;
                    }
                }
                else
                {
                    value = TuningControls.Find(x => x.Id == 29).ActiveValue;
                }
                min = TuningControls.Find(x => x.Id == 29).GetMinPossibleValue().ToString();
                max = TuningControls.Find(x => x.Id == 29).GetMaxPossibleValue().ToString();

                SL_ratio1.Minimum = Convert.ToDouble(min);
                SL_ratio1.Maximum = Convert.ToDouble(max);
                // When this runs from Reset SL_Init is true, so this assignment runs
                // SL_ratio1_ValueChanged and may pull the other ratio sliders to keep their order.
                SL_ratio1.Value = Convert.ToDouble(value);
                Active_R1 = SL_ratio1.Value;
            }
            else
            {
                SP_ratioOverride.Children.Remove(SP_ratio1);
                
            }


            //Core Ratio 2 (P2)
            if (TuningControls.Find(x => x.Id == 30) != null)
            {
                if (LoadDefault)
                {
                    value = TuningControls.Find(x => x.Id == 30).DefaultValue;
                    if (value != TuningControls.Find(x => x.Id == 30).ActiveValue)
                    {
                        change_R2 = true;
                    }
                }
                else
                {
                    value = TuningControls.Find(x => x.Id == 30).ActiveValue;
                }
                min = TuningControls.Find(x => x.Id == 30).GetMinPossibleValue().ToString();
                max = TuningControls.Find(x => x.Id == 30).GetMaxPossibleValue().ToString();



                SL_ratio2.Minimum = Convert.ToDouble(min);
                SL_ratio2.Maximum = Convert.ToDouble(max);
                SL_ratio2.Value = Convert.ToDouble(value);

                Active_R2 = SL_ratio2.Value;
            }
            else
            {
                SP_ratioOverride.Children.Remove(SP_ratio2);
                
            }

            //Core Ratio 3 (P3)
            if (TuningControls.Find(x => x.Id == 31) != null)
            {
                if (LoadDefault)
                {
                    value = TuningControls.Find(x => x.Id == 31).DefaultValue;
                    if (value != TuningControls.Find(x => x.Id == 31).ActiveValue)
                    {
                        change_R3 = true;
                    }
                }
                else
                {
                    value = TuningControls.Find(x => x.Id == 31).ActiveValue;
                }
                min = TuningControls.Find(x => x.Id == 31).GetMinPossibleValue().ToString();
                max = TuningControls.Find(x => x.Id == 31).GetMaxPossibleValue().ToString();

                SL_ratio3.Minimum = Convert.ToDouble(min);
                SL_ratio3.Maximum = Convert.ToDouble(max);
                SL_ratio3.Value = Convert.ToDouble(value);

                Active_R3 = SL_ratio3.Value;
            }
            else
            {
                SP_ratioOverride.Children.Remove(SP_ratio3);
                
            }

            //Core Ratio 4 (PN)
            if (TuningControls.Find(x => x.Id == 32) != null)
            {
                if (LoadDefault)
                {
                    value = TuningControls.Find(x => x.Id == 32).DefaultValue;
                    if (value != TuningControls.Find(x => x.Id == 32).ActiveValue)
                    {
                        change_R4 = true;
                    }
                }
                else
                {
                    value = TuningControls.Find(x => x.Id == 32).ActiveValue;
                }
                min = TuningControls.Find(x => x.Id == 32).GetMinPossibleValue().ToString();
                max = TuningControls.Find(x => x.Id == 32).GetMaxPossibleValue().ToString();

                SL_ratio4.Minimum = Convert.ToDouble(min);
                SL_ratio4.Maximum = Convert.ToDouble(max);
                SL_ratio4.Value = Convert.ToDouble(value);

                Active_R4 = SL_ratio4.Value;
            }
            else
            {
                SP_ratioOverride.Children.Remove(SP_ratio4);
                
            }

            //Ring Ratio
            if (TuningControls.Find(x => x.Id == 76) != null)
            {
                if (LoadDefault)
                {
                    value = TuningControls.Find(x => x.Id == 76).DefaultValue;
                    if (value != TuningControls.Find(x => x.Id == 76).ActiveValue)
                    {
                        change_CR = true;
                    }
                }
                else
                {
                    value = TuningControls.Find(x => x.Id == 76).ActiveValue;
                }
                min = TuningControls.Find(x => x.Id == 76).GetMinPossibleValue().ToString();
                max = TuningControls.Find(x => x.Id == 76).GetMaxPossibleValue().ToString();

                SL_Cratio.Minimum = Convert.ToDouble(min);
                SL_Cratio.Maximum = Convert.ToDouble(max);
                SL_Cratio.Value = Convert.ToDouble(value);

                Active_CR = SL_Cratio.Value;
            }
            else
            {
                SP_CPUsetList.Children.Remove(SP_CacheRatio);
                
            }

            //active override mode
            if (LoadDefault)
            {
                // Reset always returns to adaptive mode and flags the voltage as changed, even
                // when adaptive was already active.
                BTN_CPUAdaptive.IsChecked = true;
                Active_CPUVoltage_OverrideMode = false;
                change_CPUVoltage = true;
                CPUAdaptive_value.Visibility = Visibility.Visible;
                CPUoverride_override_value.Visibility = Visibility.Hidden;
                CPUoverride_offset_value.Visibility = Visibility.Hidden;
            }
            else if (TuningControls.Exists(x => x.Id == 88))
            {
                // Outside Reset, override mode is shown whenever tuning Id 88 exists, with both
                // override sliders visible.
                BTN_CPUOverride.IsChecked = true;
                Active_CPUVoltage_OverrideMode = true;
                CPUAdaptive_value.Visibility = Visibility.Hidden;
                CPUoverride_override_value.Visibility = Visibility.Visible;
                CPUoverride_offset_value.Visibility = Visibility.Visible;
            }
            else
            {
                BTN_CPUAdaptive.IsChecked = true;
                Active_CPUVoltage_OverrideMode = false;
                CPUAdaptive_value.Visibility = Visibility.Visible;
                CPUoverride_override_value.Visibility = Visibility.Hidden;
                CPUoverride_offset_value.Visibility = Visibility.Hidden;
            }

            //VID offset
            if (LoadDefault)
            {
                // The default is a 16-bit value; above 0x8000 it is made negative by its distance
                // from 0xFFFF. Example: 0xFFCE (65486) gives -(65535 - 65486) = -49, while 0x0032
                // stays 50.
                if(VoltOffset_Default > 0x8000)
                {
                    value = (-1) * (0xFFFF - VoltOffset_Default);
                }
                else
                {
                    value = Convert.ToDecimal(VoltOffset_Default);
                }
            }
            else
            {
                // Ids 34 and 2 are read here without a presence check, so both must be in the
                // list.
                value = TuningControls.Find(x => x.Id == 34).ActiveValue;
            }
            min = TuningControls.Find(x => x.Id == 34).GetMinPossibleValue().ToString();
            max = TuningControls.Find(x => x.Id == 34).GetMaxPossibleValue().ToString();
            SupportedValue = TuningControls.Find(x => x.Id == 34).SupportedValues;

            // The minimum that holds is the one from GetMinPossibleValue, assigned second.
            SL_CPUAdaptive.TickFrequency = Convert.ToDouble(SupportedValue[2] - SupportedValue[1]);
            SL_CPUAdaptive.SmallChange = SL_CPUAdaptive.TickFrequency;
            SL_CPUAdaptive.Minimum = Convert.ToDouble(SupportedValue[1]);
            SL_CPUAdaptive.Minimum = Convert.ToDouble(min);
            SL_CPUAdaptive.Maximum = Convert.ToDouble(max);
            SL_CPUAdaptive.Value = Convert.ToDouble(value);

            // Both offset sliders start from the same value and range, so Active_CPUoffset and
            // Active_CPUoverride_offset are equal after loading.
            SL_CPUoverride_offset.Minimum = Convert.ToDouble(min);
            SL_CPUoverride_offset.Maximum = Convert.ToDouble(max);
            SL_CPUoverride_offset.Value = Convert.ToDouble(value);

            Active_CPUoffset = Convert.ToDouble(value);
            Active_CPUoverride_offset = Convert.ToDouble(value);

            //CPU override
            if (LoadDefault)
            {
                // Reset sends the override value to zero, which the slider below shows as 1.25.
                value = 0;
            }
            else
            {
                value = TuningControls.Find(x => x.Id == 2).ActiveValue;
            }
            
            min = TuningControls.Find(x => x.Id == 2).GetMinPossibleValue().ToString();
            max = TuningControls.Find(x => x.Id == 2).GetMaxPossibleValue().ToString();
            SupportedValue = TuningControls.Find(x => x.Id == 2).SupportedValues;

            // Step from the supported values; the minimum is the second supported value and the
            // maximum comes from GetMaxPossibleValue.
            SL_CPUoverride_override.TickFrequency = Convert.ToDouble(SupportedValue[2] - SupportedValue[1]);
            SL_CPUoverride_override.SmallChange = SL_CPUoverride_override.TickFrequency;
            SL_CPUoverride_override.Minimum = Convert.ToDouble(SupportedValue[1]);
            SL_CPUoverride_override.Maximum = Convert.ToDouble(max);
            Active_CPUoverride = Convert.ToDouble(value);
            // A zero override shows as 1.25 on the slider while Active_CPUoverride stays 0, so any
            // later move of this slider counts as a change.
            if (value == (decimal)0)
            {
                SL_CPUoverride_override.Value = 1.25;
            }
            else
            {
                SL_CPUoverride_override.Value = Convert.ToDouble(value);
            }
            // Runs after every range is set, because it can lower the ratio maxima and hide
            // panels.
            ReadOEM();
        }

        /// <summary>
        /// Reads three firmware defaults from the GetXMP bytes of the GARNELIA_GET WMI instance,
        /// each little-endian: bytes 8 to 11 for PL1, 12 to 15 for PL2, 176 and 177 for the voltage
        /// offset. Example: bytes C8 AF 00 00 give 0xAFC8 = 45000. Any exception is swallowed and
        /// leaves the fields as they were, zero at startup.
        /// </summary>
        private void GetPL1PL2_Default()
        {
            try
            {
                ManagementObject garnelia = new ManagementObject(@"root\WMI", "GARNELIA_GET.InstanceName='ACPI\\PNP0C14\\0_0'", null);
                ManagementBaseObject outParams = garnelia.InvokeMethod("GetXMP", null, null);

                byte[] data = new byte[256];
                // The 256-byte array is replaced by the one WMI returns; the indexes below refer
                // to that returned array.
                data = (byte[])(((ManagementBaseObject)outParams["Data"]).GetPropertyValue("bytes"));
                Pl1_Default = (uint)((data[11] << 24) + (data[10] << 16) + (data[9] << 8) + data[8]);
                Pl2_Default = (uint)((data[15] << 24) + (data[14] << 16) + (data[13] << 8) + data[12]);
                VoltOffset_Default = (uint)((data[177] << 8) + data[176]);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the memory page in three parts: the profile radios from tuning Id 64, the
        /// reference clock and ratio lists from Ids 73 and 19, then timings and voltages decoded
        /// from the GetXMP bytes into myMemoryData. Only a ManagementException is caught, with a
        /// message box; other exceptions leave this method.
        /// </summary>
        private void UpdateMemorySetUI()
        {
            //profile custom
            decimal value;
            List<decimal> supportedValues = new List<decimal>();

            if (TuningControls.Exists(x => x.Id == 7))
            {
                supportedValues = TuningControls.Find(x => x.Id == 7).SupportedValues;
                box_tCL2.ItemsSource = supportedValues;
            }
            // Created before the WMI read so the decoding loop can write into its four entries.
            myMemoryData.Memory_XMP_Profile = new XMP[4];

            //profile
            if (TuningControls.Exists(x => x.Id == 64))
            {
                string st = TuningControls.Find(x => x.Id == 64).ActiveValue.ToString();
                Active_profile = Convert.ToInt16(st);
                // Active value 0 to 3 selects default, custom, XMP1 or XMP2; only custom keeps the
                // reference row and shows Reset. Active_profile keeps the number for
                // BTN_DIMMprofile.
                if (st == "0")
                {
                    profile_default.IsChecked = true;
                    if (SP_T.Children.Contains(SP_T_reference))
                    {
                        SP_T.Children.Remove(SP_T_reference);
                    }

                }
                else if (st == "1")
                {
                    profile_custom.IsChecked = true;
                    BTN_reset.Visibility = Visibility.Visible;
                }
                else if (st == "2")
                {
                    profile_XMP1.IsChecked = true;
                    if (SP_T.Children.Contains(SP_T_reference))
                    {
                        SP_T.Children.Remove(SP_T_reference);
                    }
                }
                else if (st == "3")
                {
                    profile_XMP2.IsChecked = true;
                    if (SP_T.Children.Contains(SP_T_reference))
                    {
                        SP_T.Children.Remove(SP_T_reference);
                    }
                }
            }


            //Memory Reference Clock
            if (TuningControls.Exists(x => x.Id == 73))
            {
                supportedValues = TuningControls.Find(x => x.Id == 73).SupportedValues;
                value = TuningControls.Find(x => x.Id == 73).ActiveValue;
                box_reference.ItemsSource = supportedValues;
                box_reference.Text = value.ToString();
            }

            if (TuningControls.Exists(x => x.Id == 19))
            {
                ratio_SupportList = TuningControls.Find(x => x.Id == 19).SupportedValues;


                int s = 0;
                int Count = 0;
                // The ratio choices depend on the reference clock: for "1.00" the slice runs from
                // value 14 through 31, otherwise from 8 through 20; both bounds must be in the
                // list for GetRange to succeed. Example: a list of every whole number from 8 to 31
                // gives start 6 and count 18.
                if (box_reference.Text == "1.00")
                {
                    s = ratio_SupportList.IndexOf(14);
                    Count = ratio_SupportList.IndexOf(31) - ratio_SupportList.IndexOf(14) + 1;
                }
                else
                {
                    s = ratio_SupportList.IndexOf(8);
                    Count = ratio_SupportList.IndexOf(20) - ratio_SupportList.IndexOf(8) + 1;
                }

                box_ratio.ItemsSource = ratio_SupportList.GetRange(s, Count);

                value = TuningControls.Find(x => x.Id == 19).ActiveValue;
                box_ratio.Text = value.ToString();
            }

            try
            {
                ManagementObject garnelia = new ManagementObject(@"root\WMI", "GARNELIA_GET.InstanceName='ACPI\\PNP0C14\\0_0'", null);
                ManagementBaseObject outParams = garnelia.InvokeMethod("GetXMP", null, null);

                byte[] data = new byte[256];
                data = (byte[])(((ManagementBaseObject)outParams["Data"]).GetPropertyValue("bytes"));

                myMemoryData.version = (ushort)((data[1] << 8) + data[0]);
                myMemoryData.Voltage_Unit = (ushort)((data[17] << 8) + data[16]);
                myMemoryData.Memory_Current_Voltage = (ushort)((data[19] << 8) + data[18]);
                myMemoryData.Memory_Default_Voltage = (ushort)((data[21] << 8) + data[20]);
                int j = 0;
                List<ushort> Memory_V = new List<ushort>();
                // Twelve 16-bit values at bytes 22 to 45; zeros are skipped, so the list holds
                // only the nonzero entries in order.
                for (int i = 22; i < 46; i = i + 2)
                {
                    ushort val = (ushort)((data[i + 1] << 8) + data[i]);
                    if (val != 0)
                    {
                        Memory_V.Add(val);
                        j++;
                    }

                }

                box_tV2.ItemsSource = Memory_V;

                // The voltage row is always taken out of the layout here.
                if (SP_Memory.Children.Contains(SP_Memory_voltageSet))
                {
                    SP_Memory.Children.Remove(SP_Memory_voltageSet);
                }

                UInt32 getV = 0x0000;

                // Profile voltages sit 22 bytes after each timing block, at bytes 70, 102, 134 and
                // 166; a zero is shown as 1200.
                getV = (ushort)((data[71] << 8) + data[70]);
                if (getV <= 0)
                {
                    getV = 1200;
                }
                t_V1.Text = getV.ToString();

                getV = (ushort)((data[103] << 8) + data[102]);
                if (getV <= 0)
                {
                    getV = 1200;
                }
                box_tV2.Text = getV.ToString();

                getV = (ushort)((data[135] << 8) + data[134]);
                if (getV <= 0)
                {
                    getV = 1200;
                }
                t_V3.Text = getV.ToString();

                getV = (ushort)((data[167] << 8) + data[166]);
                if (getV <= 0)
                {
                    getV = 1200;
                }
                t_V4.Text = getV.ToString();

                int[] SPD_Offset = { 48, 80, 112, 144 }; //0x30, 0x50,0x70,0x90

                // Each block holds eleven little-endian 16-bit timings in the XMP field order.
                for (int i = 0; i < 4; i++)
                {
                    int a = SPD_Offset[i];
                    myMemoryData.Memory_XMP_Profile[i].tCL = (ushort)((data[a + 1] << 8) + data[a]);
                    myMemoryData.Memory_XMP_Profile[i].tRCD_tRP = (ushort)((data[a + 3] << 8) + data[a + 2]);
                    myMemoryData.Memory_XMP_Profile[i].tRAS = (ushort)((data[a + 5] << 8) + data[a + 4]);
                    myMemoryData.Memory_XMP_Profile[i].tCWL = (ushort)((data[a + 7] << 8) + data[a + 6]);
                    myMemoryData.Memory_XMP_Profile[i].tFAW = (ushort)((data[a + 9] << 8) + data[a + 8]);
                    myMemoryData.Memory_XMP_Profile[i].tREFI = (ushort)((data[a + 11] << 8) + data[a + 10]);
                    myMemoryData.Memory_XMP_Profile[i].tRFC = (ushort)((data[a + 13] << 8) + data[a + 12]);
                    myMemoryData.Memory_XMP_Profile[i].tRRD = (ushort)((data[a + 15] << 8) + data[a + 14]);
                    myMemoryData.Memory_XMP_Profile[i].tRTP = (ushort)((data[a + 17] << 8) + data[a + 16]);
                    myMemoryData.Memory_XMP_Profile[i].tWR = (ushort)((data[a + 19] << 8) + data[a + 18]);
                    myMemoryData.Memory_XMP_Profile[i].tWTR = (ushort)((data[a + 21] << 8) + data[a + 20]);

                    if (i == 0)
                    {
                        // Profile 0 fills the read-only first column, which
                        // profile_custom_LoadDefault later copies into the custom boxes.
                        t_tCL1.Text = myMemoryData.Memory_XMP_Profile[i].tCL.ToString();
                        t_tRCD1.Text = myMemoryData.Memory_XMP_Profile[i].tRCD_tRP.ToString();
                        t_tRas1.Text = myMemoryData.Memory_XMP_Profile[i].tRAS.ToString();
                        t_tFAW1.Text = myMemoryData.Memory_XMP_Profile[i].tFAW.ToString();
                        t_tRFC1.Text = myMemoryData.Memory_XMP_Profile[i].tRFC.ToString();
                        t_tRRD1.Text = myMemoryData.Memory_XMP_Profile[i].tRRD.ToString();
                        t_tRTP1.Text = myMemoryData.Memory_XMP_Profile[i].tRTP.ToString();
                        t_tWTR1.Text = myMemoryData.Memory_XMP_Profile[i].tWTR.ToString();
                    }
                    if (i == 1)
                    {
                        // Profile 1 goes into the editable boxes; each box gets its tuning
                        // control's supported values as choices when that control exists, and the
                        // profile's value as text either way.
                        if (TuningControls.Exists(y => y.Id == 7))
                        {
                            box_tCL2.ItemsSource = TuningControls.Find(y => y.Id == 7).SupportedValues;
                        }
                        box_tCL2.Text = myMemoryData.Memory_XMP_Profile[i].tCL.ToString();

                        if (TuningControls.Exists(y => y.Id == 8))
                        {
                            box_tRCD2.ItemsSource = TuningControls.Find(y => y.Id == 8).SupportedValues;
                        }
                        box_tRCD2.Text = myMemoryData.Memory_XMP_Profile[i].tRCD_tRP.ToString();

                        if (TuningControls.Exists(y => y.Id == 10))
                        {
                            box_tRas2.ItemsSource = TuningControls.Find(y => y.Id == 10).SupportedValues;
                        }
                        box_tRas2.Text = myMemoryData.Memory_XMP_Profile[i].tRAS.ToString();

                        if (TuningControls.Exists(y => y.Id == 40))
                        {
                            box_tFAW2.ItemsSource = TuningControls.Find(y => y.Id == 40).SupportedValues;
                        }
                        box_tFAW2.Text = myMemoryData.Memory_XMP_Profile[i].tFAW.ToString();

                        if (TuningControls.Exists(y => y.Id == 21))
                        {
                            box_tRFC2.ItemsSource = TuningControls.Find(y => y.Id == 21).SupportedValues;
                        }
                        box_tRFC2.Text = myMemoryData.Memory_XMP_Profile[i].tRFC.ToString();

                        if (TuningControls.Exists(y => y.Id == 22))
                        {
                            box_tRRD2.ItemsSource = TuningControls.Find(y => y.Id == 22).SupportedValues;
                        }
                        box_tRRD2.Text = myMemoryData.Memory_XMP_Profile[i].tRRD.ToString();

                        if (TuningControls.Exists(y => y.Id == 25))
                        {
                            box_tRTP2.ItemsSource = TuningControls.Find(y => y.Id == 25).SupportedValues;
                        }
                        box_tRTP2.Text = myMemoryData.Memory_XMP_Profile[i].tRTP.ToString();

                        if (TuningControls.Exists(y => y.Id == 23))
                        {
                            box_tWTR2.ItemsSource = TuningControls.Find(y => y.Id == 23).SupportedValues;
                        }
                        box_tWTR2.Text = myMemoryData.Memory_XMP_Profile[i].tWTR.ToString();
                    }
                    // Profiles 2 and 3 feed the XMP1 and XMP2 columns; a tCL of 0 hides that radio
                    // and column, and its other timings are then not written.
                    if (i == 2)
                    {
                        t_tCL3.Text = myMemoryData.Memory_XMP_Profile[i].tCL.ToString();
                        if (t_tCL3.Text == "0") //xmp profile can't support
                        {
                            profile_XMP1.Visibility = Visibility.Hidden;
                            SP_t_xpm1.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            profile_XMP1.Visibility = Visibility.Visible;
                            SP_t_xpm1.Visibility = Visibility.Visible;

                            t_tRCD3.Text = myMemoryData.Memory_XMP_Profile[i].tRCD_tRP.ToString();
                            t_tRas3.Text = myMemoryData.Memory_XMP_Profile[i].tRAS.ToString();
                            t_tFAW3.Text = myMemoryData.Memory_XMP_Profile[i].tFAW.ToString();
                            t_tRFC3.Text = myMemoryData.Memory_XMP_Profile[i].tRFC.ToString();
                            t_tRRD3.Text = myMemoryData.Memory_XMP_Profile[i].tRRD.ToString();
                            t_tRTP3.Text = myMemoryData.Memory_XMP_Profile[i].tRTP.ToString();
                            t_tWTR3.Text = myMemoryData.Memory_XMP_Profile[i].tWTR.ToString();
                        }
                    }
                    if (i == 3)
                    {
                        t_tCL4.Text = myMemoryData.Memory_XMP_Profile[i].tCL.ToString();
                        if (t_tCL4.Text == "0") //xmp profile can't support
                        {
                            profile_XMP2.Visibility = Visibility.Hidden;
                            SP_t_xpm2.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            profile_XMP2.Visibility = Visibility.Visible;
                            SP_t_xpm2.Visibility = Visibility.Visible;

                            t_tRCD4.Text = myMemoryData.Memory_XMP_Profile[i].tRCD_tRP.ToString();
                            t_tRas4.Text = myMemoryData.Memory_XMP_Profile[i].tRAS.ToString();
                            t_tFAW4.Text = myMemoryData.Memory_XMP_Profile[i].tFAW.ToString();
                            t_tRFC4.Text = myMemoryData.Memory_XMP_Profile[i].tRFC.ToString();
                            t_tRRD4.Text = myMemoryData.Memory_XMP_Profile[i].tRRD.ToString();
                            t_tRTP4.Text = myMemoryData.Memory_XMP_Profile[i].tRTP.ToString();
                            t_tWTR4.Text = myMemoryData.Memory_XMP_Profile[i].tWTR.ToString();
                        }
                    }
                }
            }
            catch (ManagementException e)
            {
                MessageBox.Show("An error occurred while trying to execute the WMI method: " + e.Message);
            }
        }
        /// <summary>
        /// Reset for the memory page: copies the first column into the custom boxes and restores
        /// the default reference clock and memory ratio from tuning Ids 73 and 19.
        /// </summary>
        private void profile_custom_LoadDefault()
        {
            box_tCL2.Text = t_tCL1.Text;
            box_tRCD2.Text = t_tRCD1.Text;
            box_tRas2.Text = t_tRas1.Text;
            box_tFAW2.Text = t_tFAW1.Text;
            box_tRFC2.Text = t_tRFC1.Text;
            box_tRRD2.Text = t_tRRD1.Text;
            box_tRTP2.Text = t_tRTP1.Text;
            box_tWTR2.Text = t_tWTR1.Text;
            box_tV2.Text = t_V1.Text;

            decimal value = 0;
            if (TuningControls.Exists(x => x.Id == 73))
            {
                value = TuningControls.Find(x => x.Id == 73).DefaultValue;
            }
            box_reference.Text = value.ToString();

            if (TuningControls.Exists(x => x.Id == 19))
            {
                value = TuningControls.Find(x => x.Id == 19).DefaultValue;
            }
            box_ratio.Text = value.ToString();
        }



        /// <summary>
        /// Passes 3 to UpdateCPUOCIcon when ratio 1 is above its default (the turbo marker is
        /// visible) or the memory profile is not default, otherwise 2; called after loading and
        /// after each processor save.
        /// </summary>
        private void Check_OC_ON_OFF()
        {
            if ((grid_cpu_turbo_max.Visibility == Visibility.Visible) || (profile_default.IsChecked == false))
            {
                SetWMI.UpdateCPUOCIcon(3);
            }
            else
            {
                SetWMI.UpdateCPUOCIcon(2);
            }

        }
        /// <summary>
        /// Sums capacity over Win32_PhysicalMemory rows whose FormFactor is 12, converting bytes to
        /// megabytes, and keeps the highest Speed and the last Manufacturer seen. Example: two
        /// 8589934592-byte modules give 8192 + 8192 = 16384 MB, shown as "16" in memory_size. An
        /// exception stops the loop but keeps whatever was summed so far.
        /// </summary>
        private void GetMemoryInfo()
        {
            ulong Capacity = 0;
            
            MyGarneliaMemory.Speed = 0;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    //FormFactor=12 in DIMM type
                    if ((UInt16)queryObj["FormFactor"] == 12)
                    {
                        ulong moduleCapacity = (ulong)queryObj["Capacity"];
                        moduleCapacity = moduleCapacity / 1024 / 1024;// bytes = 1024 * Mb
                        Capacity = Capacity + moduleCapacity;
                        MyGarneliaMemory.Manufacturer = (string)queryObj["Manufacturer"];

                        int speed_ddr = Convert.ToInt32(queryObj["Speed"].ToString());
                        if (speed_ddr >= MyGarneliaMemory.Speed)
                        {
                            MyGarneliaMemory.Speed = speed_ddr;
                        }

                    }
                }
            }
            catch
            {
            }
            MyGarneliaMemory.Capacity = Capacity;

            memory_size.Text = (Math.Round((double)Capacity / 1024d, 2)).ToString("#0.##");
            
        }
        /// <summary>
        /// Created read-only over the "_Total" instance, which covers all processors;
        /// Read_timer_Tick calls NextValue on it.
        /// </summary>
        private void InitialiseCPUCounter()
        {
            cpuCounter = new PerformanceCounter(
                "Processor",
                "% Processor Time",
                "_Total",
                true);
        }
        private void InitializeRAMCounter()
        {
            ramCounter = new PerformanceCounter(
                "Memory",
                "Available MBytes",
                true);
        }

        /// <summary>
        /// Applies optional settings from custom.ini next to the executable; without that file
        /// nothing changes. In section Support a key set to "0" hides its panel, and CRO "0" also
        /// turns on Sync_CacheRatio. In section RATIO each key is matched as a case-insensitive
        /// substring of the processor name, and a matching number lowers the maximum of all four
        /// ratio sliders.
        /// </summary>
        private void ReadOEM()
        {
            string targetpath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\" + ("custom.ini");
            if(!File.Exists(targetpath))
            {
                return;
            }
            StringBuilder sb = new StringBuilder(255);
            // "null" comes back for any absent key, so it never equals "0" and hides nothing.
            string def = "null";
            string key = "null";

            int i = 255;
            string section = "Support";
            GetPrivateProfileString(section, "CRO", def, sb, i, targetpath); //cache ratio only
            key = sb.ToString();
            if (key == "0")
            {
                Sync_CacheRatio = true;
                SP_CacheRatio.Visibility = Visibility.Collapsed;
            }      
            GetPrivateProfileString(section, "PL", def, sb, i, targetpath);//Power Limit
            key = sb.ToString();
            if (key == "0")
            {
                SP_powerlimitset.Visibility = Visibility.Collapsed;
            }
            GetPrivateProfileString(section, "CPUV", def, sb, i, targetpath);//CPU voltage
            key = sb.ToString();
            if (key == "0")
            {
                SP_CPUVoltageSet.Visibility = Visibility.Collapsed;
            }
            GetPrivateProfileString(section, "VR", def, sb, i, targetpath);//VR setting
            key = sb.ToString();
            if (key == "0")
            {
                SP_VRset.Visibility = Visibility.Collapsed;
            }
            GetPrivateProfileString(section, "DIMMcustom", def, sb, i, targetpath);//memory profile -> Custom
            key = sb.ToString();
            if (key == "0")
            {
                SP_P_Custom.Visibility = Visibility.Collapsed;
                box_reference.Visibility = Visibility.Collapsed;
                SP_t_custom.Visibility = Visibility.Collapsed;
            }

            //ratio
            byte[] Value = new byte[128];
            section = "RATIO";
            // The size is given in characters: 64 UTF-16 characters fill the 128 bytes.
            GetPrivateProfileSection(section, Value, Value.Length / 2, targetpath);
            // The UTF-16 buffer is decoded, trailing nulls removed, and split into key=value
            // lines. Example: "X1=40\0Y2=42\0\0" gives "X1=40" and "Y2=42".
            string[] Unicode_value = Encoding.Unicode.GetString(Value).Trim('\0').Split('\0');

            // An empty section decodes to one empty string, which the second test catches.
            if (Unicode_value.Length == 0)
            {
                return;
            }
            else if (Unicode_value.Length == 1 && Unicode_value[0] == "")
            {
                return;
            }

            List<string> CPUname = new List<string>();
            
            foreach (string a in Unicode_value)
            {
                // Each line must contain '=' for its key to be cut out.
                CPUname.Add(a.Substring(0, a.IndexOf("=")));
            }

            string CPU_ID = CPU_name.Content.ToString().ToUpper();
            foreach (string name in CPUname)
            {
                if (CPU_ID.Contains(name.ToUpper()))
                {         
                    // The value is fetched again by key through GetPrivateProfileString rather
                    // than taken from the decoded line.
                    GetPrivateProfileString(section, name, def, sb, i, targetpath);
                    key = sb.ToString();
                    if (key != "null" && key != "0")
                    {
                        int ratio = 0;
                        if (int.TryParse(key, out ratio))
                        {
                            // A ratio above the current maximum ends the method, so later keys are
                            // not checked; otherwise all four maxima drop to it and later matches
                            // can lower them further. Example: maximum 50 and value 45 set 45,
                            // after which a match of 48 returns.
                            if(ratio > SL_ratio1.Maximum)
                            {
                                return;
                            }
                            SL_ratio1.Maximum = ratio;//21=2.1GHz
                            SL_ratio2.Maximum = ratio;
                            SL_ratio3.Maximum = ratio;
                            SL_ratio4.Maximum = ratio;
                            
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Picks a section of oclanguage.ini from the current culture name and loads three texts.
        /// The tests are substring matches tried in order, so the first hit wins: "en-gb" gives
        /// "en-US", "ja-jp" gives "ja", and a culture that matches none falls back to "en-US". An
        /// absent key leaves "null" as the text, and exceptions are swallowed.
        /// </summary>
        private void LoadMultiLang()
        {
            StringBuilder sb = new StringBuilder(255);
            string def = "null";
            int i = 255;
            
            string targetpath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            FontFamily fontFamily = new FontFamily("Calibri");

            string file = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();

            try
            {
                if (file.Contains("en-"))
                {
                    file = "en-US";
                }
                else if (file.Contains("es"))
                {
                    file = "es";
                }
                else if (file.Contains("de"))
                {
                    file = "de";
                }
                else if (file.Contains("it"))
                {
                    file = "it";
                }
                else if (file.Contains("ja"))
                {
                    file = "ja";
                }
                else if (file.Contains("ko"))
                {
                    file = "ko";
                }
                else if (file.Contains("zh-cn"))
                {
                    file = "zh-cn";
                }
                else if (file.Contains("zh-tw"))
                {
                    file = "zh-tw";
                }
                else if (file.Contains("fr-fr"))
                {
                    file = "fr-fr";
                }
                else if (file.Contains("fr-ca"))
                {
                    file = "fr-ca";
                }
                else if (file.Contains("pt-br"))
                {
                    file = "pt-br";
                }
                else if (file.Contains("pt-pt"))
                {
                    file = "pt-pt";
                }
                else if (file.Contains("tr-tr"))
                {
                    file = "tr-tr";
                }
                else if (file.Contains("th-th"))
                {
                    file = "th-th";
                }
                else if (file.Contains("vi-vn"))
                {
                    file = "vi-vn";
                }
                else if (file.Contains("ru"))
                {
                    file = "ru";
                }
                else
                {
                    file = "en-US";
                }

                // Keys are Lang_tag1 followed by the field or control name.
                GetPrivateProfileString(file, Lang_tag1 + "warning_tag", def, sb, i, targetpath + "\\" + "oclanguage.ini");
                warning_tag = sb.ToString();
                


                GetPrivateProfileString(file, Lang_tag1 + "BTN_quit", def, sb, i, targetpath + "\\" + "oclanguage.ini");
                BTN_quit.Content = sb.ToString();

                GetPrivateProfileString(file, Lang_tag1 + "BTN_save", def, sb, i, targetpath + "\\" + "oclanguage.ini");
                BTN_save.Content = sb.ToString();
            }
            catch
            {

            }
        }

        float rateW;
        float rateH;
        /// <summary>
        /// Scales the XAML size by the primary screen against 1920 by 1080 and then halves it.
        /// Example: on a 1920-wide screen rateW is 1 and Width becomes half the XAML width; on a
        /// 3840-wide screen rateW is 0.5 and Width equals the XAML width. rateW and rateH are kept
        /// so dialogs are sized the same way.
        /// </summary>
        private void FitWindowSize()
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            rateW = 1920 / (float)screenWidth;
            rateH = 1080 / (float)screenHeight;
            Width = _dbRawWidth / rateW /2;
            Height = _dbRawHeight / rateH /2;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InvalidateVisual();
        }



        /// <summary>
        /// One cycle is ten ticks. A sampling tick (count 0 or 11) reads processor frequency,
        /// voltage, usage, memory frequency and memory use, and on every sixth pass the
        /// temperature; a changed reading sets an update flag and a target angle. The next nine
        /// ticks (count 2 to 10) move each flagged arc a tenth of the way and snap it to the target
        /// on count 10, and each also refreshes Save's enabled state. At 100 ms per tick a cycle
        /// takes about one second.
        /// </summary>
        private void Read_timer_Tick(object sender, EventArgs e)
        {
            if (timer_count == 11 || timer_count == 0)//clk speed/CPU_voltage/CPU_temp/RAM
            {
                timer_count = 1;

                decimal d = Convert.ToDecimal(monitor.GetMonitorValue(5));
                string value = Math.Round(d, 2).ToString("#0.###");
                // Monitor 5 is rounded to two decimals and multiplied by 1000; example 2.35
                // becomes 2350, which is compared with the label to decide whether the dial moves.
                freq_new = (int)((Convert.ToDouble(value)) * 1000);
                if (Convert.ToInt16(GPU_freq_v.Content) != freq_new)
                {
                    updateFreqUI = true;
                    Update_freq_ui(freq_new);
                    GPU_freq_v.Content = freq_new;
                }

                d = Convert.ToDecimal(monitor.GetMonitorValue(2768240644));
                cpu_voltage_v.Text = (Math.Round(d, 4).ToString("#0.#####"));


                if (timer_temp > 5)
                {
                    timer_temp = 0;
                    d = Convert.ToDecimal(monitor.GetMonitorValue(2701131777));
                    string temp = (Math.Round(d, 0).ToString("#0.####"));
                    Temp_new = Convert.ToInt16(temp);
                    if (Convert.ToInt16(Temp_v.Content) != Temp_new)
                    {
                        updateTempUI = true;
                        Temp_v.Content = Temp_new.ToString();
                        Update_Temp_ui(Temp_new);
                    }
                    
                }

                timer_temp++;

                // Rounded to a whole percent for both the text and the usage bar.
                string CPU_utilization = Convert.ToInt32(cpuCounter.NextValue()).ToString();

                cpu_utilization_v.Text = CPU_utilization;
                cpu_usage_bar.Value = Convert.ToInt16(CPU_utilization);


                d = Convert.ToDecimal(monitor.GetMonitorValue(17));
                string value2 = Math.Round(d, 0).ToString("#0.###");
                freq_M_new = (int)((Convert.ToDouble(value2)));
                if (Convert.ToInt16(memory_freq_v.Content) != freq_M_new)
                {
                    updateMemoryFreqUI = true;
                    memory_freq_v.Content = freq_M_new;

                    // The label keeps the real reading, but the dial target is capped at full
                    // scale so the arc stops at its end.
                    if (MemoryFreqFull < freq_M_new)
                    {
                        freq_M_new = MemoryFreqFull;
                    }
                    Update_Memoryfreq_ui(freq_M_new);
                }

                // Capacity and Available MBytes are both in MB. Example: 16384 total and 6000
                // available give 10384 in use, a bar at 10.14 of 16 GB, and 63%. With no capacity
                // read by GetMemoryInfo the memory bars are left as they are.
                if (MyGarneliaMemory.Capacity > 0)
                {
                    UInt64 RamInUse = MyGarneliaMemory.Capacity - (ulong)ramCounter.NextValue();

                    mem_InUse_bar.Maximum = Math.Round((double)MyGarneliaMemory.Capacity / 1024d, 2);
                    mem_InUse_bar.Value = Math.Round((double)RamInUse / 1024d, 2);
                    int s_var = (int)(((ulong)100 * RamInUse) / MyGarneliaMemory.Capacity);
                    string RAM_percent = s_var.ToString();
                    memory_utilization_v.Text = RAM_percent;
                    mem_usage_bar.Value = (double)s_var;
                }
            }
            else
            {
                double s1;
                double s2;
                if (updateFreqUI)
                {
                    if (angle_old > angle_new)
                    {
                        // Each step is a tenth of the distance between start and target. Example:
                        // from -50 to 30 each tick adds 8.
                        s1 = (angle_old - angle_new) / 10;
                        Arc_freq.EndAngle = Arc_freq.EndAngle - s1;
                    }
                    else
                    {
                        s2 = (angle_new - angle_old) / 10;
                        Arc_freq.EndAngle = Arc_freq.EndAngle + s2;
                    }

                    // On count 10 the arc is set exactly to its target so rounding cannot leave it
                    // short, and the flag is cleared.
                    if (timer_count == 10)
                    {
                        Arc_freq.EndAngle = angle_new;
                        updateFreqUI = false;
                    }
                    // Keeps the arc within the dial's -127 to 127.
                    if (Arc_freq.EndAngle > 127)
                    {
                        Arc_freq.EndAngle = 127;
                    }
                    else if (Arc_freq.EndAngle < -127)
                    {
                        Arc_freq.EndAngle = -127;
                    }

                    Update_freq_ui_color((int)(Arc_freq.EndAngle));

                }
                double u1;
                double u2;
                if (updateMemoryFreqUI)
                {
                    if (angle_old_M > angle_new_M)
                    {
                        u1 = (angle_old_M - angle_new_M) / 10;
                        Arc_freq_Memory.EndAngle = Arc_freq_Memory.EndAngle - u1;
                    }
                    else
                    {
                        u2 = (angle_new_M - angle_old_M) / 10;
                        Arc_freq_Memory.EndAngle = Arc_freq_Memory.EndAngle + u2;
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
                    Update_Memoryfreq_ui_color((int)(Arc_freq_Memory.EndAngle));
                }
                double v1;
                double v2;
                if (updateTempUI)
                {
                    if (angle_old_T > angle_new_T)
                    {
                        v1 = (angle_old_T - angle_new_T) / 10;
                        Arc_freq_Temp.EndAngle = Arc_freq_Temp.EndAngle - v1;
                    }
                    else
                    {
                        v2 = (angle_new_T - angle_old_T) / 10;
                        Arc_freq_Temp.EndAngle = Arc_freq_Temp.EndAngle + v2;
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
                    Update_Temp_ui_color((int)(Arc_freq_Temp.EndAngle));
                }

                // Save follows the flags of the page that is showing: the processor flags when
                // check_cpu is checked, otherwise change_profile.
                if (check_cpu.IsChecked == true)
                {
                    if (change_CPUVoltage || change_PL1 || change_PL2 || change_PLTime || change_VR || change_R1 || change_R2 || change_R3 || change_R4 || change_CR)
                    {
                        BTN_save.IsEnabled = true;
                    }
                    else
                    {
                        BTN_save.IsEnabled = false;
                    }
                }
                else
                {
                    if (change_profile)
                    {
                        BTN_save.IsEnabled = true;
                    }
                    else
                    {
                        BTN_save.IsEnabled = false;
                    }
                }
                


            }

            timer_count++;
        }
        /// <summary>
        /// Sets the start and target angles for a new frequency; Read_timer_Tick does the
        /// animation. Example: full scale 4700 gives a unit of 18.5, so 3000 maps to 162 - 127 =
        /// 35.
        /// </summary>
        private void Update_freq_ui(int freq)
        {
            angle_old = Arc_freq.EndAngle;
            // Uses the same scale as Update_InfoUI. angle_old starts from wherever the arc is now,
            // whether or not an animation is under way.
            double freq_oneUnit = Math.Round((double)GPUfreqfull / 254, 1);
            angle_new = (Math.Round(freq / freq_oneUnit, 0) - 127);

        }
        /// <summary>
        /// Colours the frequency arc from its angle, shifted to 0 to 254. Below 128 green stays
        /// 255, red grows as the angle falls and blue as it rises; from 128 up red rises and green
        /// falls. Example: angle 0 (127) gives 0, 255, 228 and angle 127 (254) gives 127, 2, 237,
        /// both at alpha 224.
        /// </summary>
        private void Update_freq_ui_color(int EndAngle)
        {
            EndAngle = EndAngle + 127;
            byte r;
            byte g;
            byte b;
            if (EndAngle < 128)
            {
                r = (byte)((127 - (EndAngle)) / 3);
                g = 255;
                b = (byte)(EndAngle * 2 - 26);
            }
            else
            {
                r = (byte)(EndAngle - 127);
                g = (byte)((255 - EndAngle) * 2);
                b = (byte)(228 + EndAngle / 27);
            }
            Brush c2 = new SolidColorBrush(Color.FromArgb(224, r, g, b)); ;
            Arc_freq.Fill = c2;
            r_old = r;
            g_old = g;
            b_old = b;
        }

        /// <summary>
        /// Same scale and method as Update_freq_ui, with MemoryFreqFull as full scale.
        /// </summary>
        private void Update_Memoryfreq_ui(int freq)
        {
            angle_old_M = Arc_freq_Memory.EndAngle;
            double freq_oneUnit = Math.Round((double)MemoryFreqFull / 254, 1);
            angle_new_M = (Math.Round(freq / freq_oneUnit, 0) - 127);

        }
        /// <summary>
        /// Same colour formula as Update_freq_ui_color, applied to the memory arc.
        /// </summary>
        private void Update_Memoryfreq_ui_color(int EndAngle)
        {
            EndAngle = EndAngle + 127;
            byte r;
            byte g;
            byte b;
            if (EndAngle < 128)
            {
                r = (byte)((127 - (EndAngle)) / 3);
                g = 255;
                b = (byte)(EndAngle * 2 - 26);
            }
            else
            {
                r = (byte)(EndAngle - 127);
                g = (byte)((255 - EndAngle) * 2);
                b = (byte)(228 + EndAngle / 27);
            }
            Brush c2 = new SolidColorBrush(Color.FromArgb(224, r, g, b)); ;
            Arc_freq_Memory.Fill = c2;
            Mr_old = r;
            Mg_old = g;
            Mb_old = b;
        }


        /// <summary>
        /// Temperature target angle. Example: full scale 120 gives a unit of 0.5 (rounded from
        /// 0.47), so 60 maps to 120 - 127 = -7.
        /// </summary>
        private void Update_Temp_ui(int temp)
        {
            angle_old_T = Arc_freq_Temp.EndAngle;
            double temp_oneUnit = Math.Round((double)GPUTempFull / 254, 1);
            angle_new_T = (Math.Round(temp / temp_oneUnit, 0) - 127);

        }
        /// <summary>
        /// Two colours only: blue while the arc is at or below angle 0, red once it passes. Example
        /// with full scale 120: 60 gives -7 and blue, 64 gives 1 and red.
        /// </summary>
        private void Update_Temp_ui_color(int EndAngle)
        {
            EndAngle = EndAngle + 127;
            byte r;
            byte g;
            byte b;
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
            Brush c2 = new SolidColorBrush(Color.FromArgb(224, r, g, b)); ;
            Arc_freq_Temp.Fill = c2;
            Tr_old = r;
            Tg_old = g;
            Tb_old = b;
        }

        private void BTN_Back_Click(object sender, RoutedEventArgs e)
        {
            // Sampling stops before the window closes.
            Read_timer.Stop();
            this.Close();
        }

        /// <summary>
        /// Routes Save by page: the processor page gets a Warnings dialog, the memory page a
        /// Warnings_Restart dialog only on AC power, otherwise the power warning. In both dialogs
        /// OK runs BTN_OK_Click, which checks the page again; dialog sizes are divided by rateW and
        /// rateH like the main window.
        /// </summary>
        private void BTN_save_Click(object sender, RoutedEventArgs e)
        {
            if (check_cpu.IsChecked == true)
            {
                Warnings warn = new Warnings();
                warn.Owner = this;
                warn.Width = warn.Width / rateW / 2;
                warn.Height = warn.Height / rateH / 2;
                warn.BTN_Cancel.Click += new RoutedEventHandler(BTN_Cancel_Click);
                warn.BTN_OK.Click += new RoutedEventHandler(BTN_OK_Click);
                warn.ShowDialog();
            }
            else if (SystemParameters.PowerLineStatus == PowerLineStatus.Online)//psu connect
            {

                Warnings_Restart warn = new Warnings_Restart();
                warn.Owner = this;
                warn.Width = warn.Width / rateW / 1.7;
                warn.Height = warn.Height / rateH / 1.7;
                warn.BTN_Cancel.Click += new RoutedEventHandler(BTN_Cancel_Click);
                warn.BTN_OK.Click += new RoutedEventHandler(BTN_OK_Click);
                warn.ShowDialog();
            }
            else
            {
                show_ACWarning();
            }

        }


        /// <summary>
        /// Writes processor settings in a fixed order: each flagged setting through Set_TuningID,
        /// then the full package through WriteWMI_package2, then reloads the control list and
        /// redraws. SL_Init is lowered while Update_CPUsetUI refills the sliders so the refill sets
        /// no flags, and raised again afterwards.
        /// </summary>
        void Set_CPUOC()
        {
            decimal value;
            #region set CPU OC
            if (change_PL1)
            {
                value = Convert.ToDecimal(SL_powerlimit1.Value);
                Set_TuningID(48, value);
            }

            if (change_PLTime)
            {
                // The time is sent as the value shown in the text box, not the slider's index.
                value = Convert.ToDecimal(powerlimittime_value.Text);
                Set_TuningID(66, value);
            }

            if (change_PL2)
            {
                if (BTN_PL2_EN.IsChecked == true)
                {
                    // When PL2 was not enabled at load, Id 49 is set first and the list reloaded
                    // so Set_TuningID can find Id 47; unchecking sends 0 to Id 49 only.
                    if (Active_PL2_EN == false)
                    {
                        Set_TuningID(49, 1);
                        TuningControls = tuningInfo.GetAvailableControls();
                    }
                    value = Convert.ToDecimal(SL_powerlimit2.Value);
                    Set_TuningID(47, value);
                }
                else
                {
                    Set_TuningID(49, 0);
                }

            }
            if (change_VR)
            {
                if (check_VRAuto.IsChecked == true)
                {
                    // Auto sends the marker value that the VR control lists among its supported
                    // values.
                    value = Convert.ToDecimal("79228162514264337593543950335");
                }
                else
                {
                    value = Convert.ToDecimal(SL_VRlimit.Value);
                }

                Set_TuningID(102, value);
            }

            if (change_R1)
            {
                value = Convert.ToDecimal(SL_ratio1.Value);
                Set_TuningID(29, value);
            }
            if (change_R2)
            {
                value = Convert.ToDecimal(SL_ratio2.Value);
                Set_TuningID(30, value);
            }
            if (change_R3)
            {
                value = Convert.ToDecimal(SL_ratio3.Value);
                Set_TuningID(31, value);
            }
            if (change_R4)
            {
                value = Convert.ToDecimal(SL_ratio4.Value);
                Set_TuningID(32, value);
            }

            if (change_CR)
            {
                value = Convert.ToDecimal(SL_Cratio.Value);
                Set_TuningID(76, value);
            }

            if (change_CPUVoltage)
            {
                decimal offset;
                decimal override_ctrl;
                // Override sends the override voltage to Id 2 and its offset to Id 34; adaptive
                // sends 0 to Id 2 and the adaptive offset to Id 34.
                if (BTN_CPUOverride.IsChecked == true)
                {
                    override_ctrl = Convert.ToDecimal(SL_CPUoverride_override.Value);
                    offset = Convert.ToDecimal(SL_CPUoverride_offset.Value);
                    value = 1;
                }
                else
                {
                    override_ctrl = 0;
                    offset = Convert.ToDecimal(SL_CPUAdaptive.Value);
                    value = 0;
                }
                Set_TuningID(2, override_ctrl);
                Set_TuningID(34, offset);
                if (BTN_CPUOverride.IsChecked == true)
                {
                    TuningControls = tuningInfo.GetAvailableControls();
                }
                    
            }

            WriteWMI_package2();
            TuningControls = tuningInfo.GetAvailableControls();

            SL_Init = false;
            Update_CPUsetUI(false);
            SL_Init = true;
            // Update_InfoUI sets the interval and starts Read_timer again.
            Read_timer.Stop();
            Update_InfoUI();
            #endregion
        }

        /// <summary>
        /// Tunes one control and returns the library's success result. The Find throws if the Id is
        /// not in TuningControls, which is why callers reload the list before tuning an Id that
        /// appears only after another write. The reboot value from the list is replaced by Tune's
        /// out value and is not returned.
        /// </summary>
        private bool Set_TuningID(UInt32 ID, decimal value)
        {
            bool reboot = false;
            reboot = TuningControls.Find(x => x.Id == ID).RequiresReboot;
            Boolean Re = SetTuning.Tune(ID, value, out reboot);
            return Re;
        }
        /// <summary>
        /// Applies the chosen memory profile and then restarts the computer at once with
        /// shutdown.exe -f -r -t 0, closing the window afterwards. Default, XMP1 and XMP2 only set
        /// Id 64 to 0, 2 or 3. Custom sets Id 64 to 1, then the reference clock, the ratio and
        /// eight timings, and writes the voltage to an event log. Tune results are not checked.
        /// </summary>
        void Set_MemoryOC()
        {
            Boolean reboot;
            int profile_mode_enable_custom = 0;
            change_profile = false;
            if (profile_default.IsChecked == true)
            {
                SetTuning.Tune(64, 0, out reboot);
            }
            else if (profile_custom.IsChecked == true)
            {
                profile_mode_enable_custom = 1;

            }
            else if (profile_XMP1.IsChecked == true)
            {
                SetTuning.Tune(64, 2, out reboot);
            }
            else if (profile_XMP2.IsChecked == true)
            {
                SetTuning.Tune(64, 3, out reboot);
            }

            if (profile_mode_enable_custom == 1)
            {
                // Every box is parsed before any tuning call, so a box that is not a number throws
                // before anything is written.
                decimal reference = Convert.ToDecimal(box_reference.Text);
                decimal ratio = Convert.ToDecimal(box_ratio.Text);
                decimal tCL2 = Convert.ToDecimal(box_tCL2.Text);
                decimal tRCD2 = Convert.ToDecimal(box_tRCD2.Text);
                decimal tRas2 = Convert.ToDecimal(box_tRas2.Text);
                decimal tFAW2 = Convert.ToDecimal(box_tFAW2.Text);
                decimal tRFC2 = Convert.ToDecimal(box_tRFC2.Text);
                decimal tRRD2 = Convert.ToDecimal(box_tRRD2.Text);
                decimal tRTP2 = Convert.ToDecimal(box_tRTP2.Text);
                decimal tWTR2 = Convert.ToDecimal(box_tWTR2.Text);

                SetTuning.Tune(64, 1, out reboot);
                SetTuning.Tune(73, reference, out reboot);
                SetTuning.Tune(19, ratio, out reboot);
                SetTuning.Tune(7, tCL2, out reboot);
                SetTuning.Tune(8, tRCD2, out reboot);
                SetTuning.Tune(10, tRas2, out reboot);
                SetTuning.Tune(40, tFAW2, out reboot);
                SetTuning.Tune(21, tRFC2, out reboot);
                SetTuning.Tune(22, tRRD2, out reboot);
                SetTuning.Tune(25, tRTP2, out reboot);
                SetTuning.Tune(23, tWTR2, out reboot);

                // This local handle hides the static outlog field and uses its own source and log
                // names.
                EventLog outlog = new EventLog();//power bios
                outlog.Source = "PowerBiosServerSource";
                outlog.Log = "PowerBiosServerLog";

                //Write DIMM profile Voltage
                UInt32 data = 0;
                // The entry carries 19 in the top byte and the voltage in the low 16 bits.
                // Example: 1350 gives 318767104 | 1350 = 318768454, logged as
                // "w_arg121^318768454".
                int high = 19 << 24;
                data = Convert.ToUInt16(box_tV2.Text);
                data = (uint)high | data;
                outlog.WriteEntry("w_arg121^" + data.ToString());

            }

            Check_OC_ON_OFF();

            // Waits half a second before closing the loading window and restarting.
            Thread.Sleep(500);
            loadingW.Close();
            Process.Start("shutdown.exe", "-f -r -t " + 0);
            Close();
        }

        /// <summary>
        /// Builds a 255-byte block of all processor settings and passes it to the Package2 method
        /// of the GARNELIA_GET instance; nothing is sent when myMemoryData.version is 1. Numbers
        /// are little-endian: bytes 192 to 195 hold PL1 × 1000 with 196 set to 1, 197 to 200 PL2
        /// with its enable in 201, 202 and 203 the time value, 208 to 212 the four ratios and cache
        /// ratio, 213 override mode, 214 and 215 override voltage × 1000, 216 and 217 the offset
        /// size and 218 its sign.
        /// </summary>
        private void WriteWMI_package2()
        {
            if (myMemoryData.version == 1)
            {
                return;
            }
            try
            {
                int value = 0;
                ManagementObject garnelia = new ManagementObject(@"root\WMI", "GARNELIA_GET.InstanceName='ACPI\\PNP0C14\\0_0'", null);
                ManagementBaseObject inParamsGarneliaWMI = garnelia.GetMethodParameters("Package2");

                byte[] data = new byte[255];

                // Example: PL1 45 gives 45000, stored as C8 AF 00 00.
                value = (int)(SL_powerlimit1.Value * 1000);//pl1
                data[192] = Convert.ToByte(value & 255);
                data[193] = Convert.ToByte((value >> 8) & 255);
                data[194] = Convert.ToByte((value >> 16) & 255);
                data[195] = Convert.ToByte((value >> 24) & 255);
                data[196] = 1;

                if (BTN_PL2_EN.IsChecked == true)
                {
                    data[201] = 1;//PL2EN
                    value = (int)(SL_powerlimit2.Value * 1000);
                    data[197] = Convert.ToByte(value & 255);
                    data[198] = Convert.ToByte((value >> 8) & 255);
                    data[199] = Convert.ToByte((value >> 16) & 255);
                    data[200] = Convert.ToByte((value >> 24) & 255);
                }
                else
                {
                    data[201] = 0;//PL2EN disable
                    // With PL2 off the firmware default is written as read, already on the same ×
                    // 1000 scale as the slider values above.
                    value = (int)Pl2_Default;
                    data[197] = Convert.ToByte(value & 255);
                    data[198] = Convert.ToByte((value >> 8) & 255);
                    data[199] = Convert.ToByte((value >> 16) & 255);
                    data[200] = Convert.ToByte((value >> 24) & 255);
                }

                // Only the low 16 bits of the whole-number time value are kept.
                value = (int)Convert.ToDouble(powerlimittime_value.Text);
                data[202] = Convert.ToByte(value & 255);
                data[203] = Convert.ToByte((value >> 8) & 255);

                // Convert.ToByte rounds each slider value to a whole number.
                data[208] = Convert.ToByte(SL_ratio1.Value);
                data[209] = Convert.ToByte(SL_ratio2.Value);
                data[210] = Convert.ToByte(SL_ratio3.Value);
                data[211] = Convert.ToByte(SL_ratio4.Value);
                data[212] = Convert.ToByte(SL_Cratio.Value);



                if (BTN_CPUOverride.IsChecked == true)
                {
                    data[213] = 1;
                    // Example: 1.25 gives 1250, stored as E2 04.
                    value = (int)(SL_CPUoverride_override.Value * 1000);
                    data[214] = Convert.ToByte(value & 255);
                    data[215] = Convert.ToByte((value >> 8) & 255);

                    value = (int)SL_CPUoverride_offset.Value;

                    // Offsets are stored as size plus a sign byte. Example: -50 gives 50, 0 and
                    // sign 1; 30 gives 30, 0 and sign 0.
                    if (value >= 0)
                    {
                        data[218] = 0;
                        data[216] = Convert.ToByte(value & 255);
                        data[217] = Convert.ToByte((value >> 8) & 255);
                    }
                    else
                    {
                        data[218] = 1;//negative
                        value = value * (-1);
                        data[216] = Convert.ToByte(value & 255);
                        data[217] = Convert.ToByte((value >> 8) & 255);
                    }
                }
                else
                {
                    // Adaptive mode zeroes the override flag and voltage bytes.
                    data[213] = 0;
                    data[214] = 0;
                    data[215] = 0;
                    value = (int)SL_CPUAdaptive.Value;


                    if (value >= 0)
                    {
                        data[218] = 0;
                        data[216] = Convert.ToByte(value & 255);
                        data[217] = Convert.ToByte((value >> 8) & 255);
                    }
                    else
                    {
                        data[218] = 1;//negative
                        value = value * (-1);
                        data[216] = Convert.ToByte(value & 255);
                        data[217] = Convert.ToByte((value >> 8) & 255);
                    }
                }
                // Id 88 is set to 1 for override mode after reloading the list so Set_TuningID can
                // find it.
                if (BTN_CPUOverride.IsChecked == true)
                {
                    TuningControls = tuningInfo.GetAvailableControls();
                    Set_TuningID(88, 1);
                }
                    
                
                

                // The block is passed as the Bytes parameter of Package2.
                inParamsGarneliaWMI["Bytes"] = data;
                garnelia.InvokeMethod("Package2", inParamsGarneliaWMI, null);

                
            }
            catch (ManagementException e)
            {
                MessageBox.Show("An error occurred while trying to execute the WMI method: " + e.Message);
            }
        }

        /// <summary>
        /// Shows the Warnings dialog with the power text and only Cancel, so nothing is saved from
        /// it; unlike the save dialogs it has no Owner.
        /// </summary>
        void show_ACWarning()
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
        /// Runs the save for the page that is showing. The processor path saves without a power
        /// check; the memory path checks AC power again. A new LoadingWindow is made because the
        /// first one was closed at startup.
        /// </summary>
        void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            if (check_cpu.IsChecked == true)
            {
                Set_CPUOC();
                Check_OC_ON_OFF();
            }
            else
            {
                if (SystemParameters.PowerLineStatus == PowerLineStatus.Online)//psu connect
                {
                    loadingW = new LoadingWindow();
                    loadingW.Show();
                    Set_MemoryOC();
                }
                else
                {
                    show_ACWarning();
                }
            }



        }
        /// <summary>
        /// Keeps ratio 1 ≥ ratio 2 ≥ ratio 3 ≥ ratio 4 and the cache ratio ≤ ratio 1 by pulling
        /// lower sliders down; each assignment fires that slider's own handler, which updates its
        /// change flag. Example: ratios 45, 44, 43, 42 with ratio 1 moved to 43 end as 43, 43, 43,
        /// 42. Focus is taken again at the end because the nested handlers move it to their own
        /// sliders.
        /// </summary>
        private void SL_ratio1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_ratio1.Focus();
            if (SL_Init)
            {
                if (SL_ratio1.Value < SL_ratio2.Value)
                {
                    SL_ratio2.Value = SL_ratio1.Value;
                }
                if (SL_ratio2.Value < SL_ratio3.Value)
                {
                    SL_ratio3.Value = SL_ratio2.Value;
                }
                if (SL_ratio3.Value < SL_ratio4.Value)
                {
                    SL_ratio4.Value = SL_ratio3.Value;
                }
                // With Sync_CacheRatio the cache ratio simply follows ratio 1.
                if (Sync_CacheRatio) //cache ratio =p1
                {
                    SL_Cratio.Value = SL_ratio1.Value;
                }

                if (SL_Cratio.Value > SL_ratio1.Value)
                {
                    SL_Cratio.Value = SL_ratio1.Value;
                }

                if (Active_R1 != SL_ratio1.Value)
                {
                    change_R1 = true;
                }
                else
                {
                    change_R1 = false;
                }

            }
            SL_ratio1.Focus();
        }

        /// <summary>
        /// Pulls ratios 3 and 4 down and ratio 1 up so the order holds; when ratio 1 moves, its own
        /// handler deals with the cache ratio.
        /// </summary>
        private void SL_ratio2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_ratio2.Focus();
            if (SL_Init)
            {
                if (SL_ratio2.Value < SL_ratio3.Value)
                {
                    SL_ratio3.Value = SL_ratio2.Value;
                }
                if (SL_ratio3.Value < SL_ratio4.Value)
                {
                    SL_ratio4.Value = SL_ratio3.Value;
                }
                if (SL_ratio2.Value > SL_ratio1.Value)
                {
                    SL_ratio1.Value = SL_ratio2.Value;
                }

                if (Active_R2 != SL_ratio2.Value)
                {
                    change_R2 = true;
                }
                else
                {
                    change_R2 = false;
                }
            }

            SL_ratio2.Focus();
        }

        /// <summary>
        /// Pulls ratio 4 down and ratios 2 and 1 up so the order holds.
        /// </summary>
        private void SL_ratio3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_ratio3.Focus();
            if (SL_Init)
            {
                if (SL_ratio3.Value < SL_ratio4.Value)
                {
                    SL_ratio4.Value = SL_ratio3.Value;
                }
                if (SL_ratio3.Value > SL_ratio2.Value)
                {
                    SL_ratio2.Value = SL_ratio3.Value;
                }
                if (SL_ratio2.Value > SL_ratio1.Value)
                {
                    SL_ratio1.Value = SL_ratio2.Value;
                }

                if (Active_R3 != SL_ratio3.Value)
                {
                    change_R3 = true;
                }
                else
                {
                    change_R3 = false;
                }
            }

            SL_ratio3.Focus();
        }

        /// <summary>
        /// Clicking Adaptive clears the voltage flag only when the loaded mode was adaptive;
        /// otherwise the flag is set. Slider differences are not compared here.
        /// </summary>
        private void BTN_CPUAdaptive_Click(object sender, RoutedEventArgs e)
        {
            if (SL_Init)
            {

                if ((!Active_CPUVoltage_OverrideMode) && (BTN_CPUAdaptive.IsChecked == true))
                {
                    change_CPUVoltage = false;
                }
                else
                {
                    change_CPUVoltage = true;
                }


                if (BTN_CPUAdaptive.IsChecked == true)
                {
                    CPUAdaptive_value.Visibility = Visibility.Visible;
                    CPUoverride_override_value.Visibility = Visibility.Hidden;
                    CPUoverride_offset_value.Visibility = Visibility.Hidden;
                }
            }

        }

        private void BTN_CPUAdaptive_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Mirror of BTN_CPUAdaptive_Click: the flag clears only when override was the loaded mode.
        /// </summary>
        private void BTN_CPUOverride_Click(object sender, RoutedEventArgs e)
        {
            if (SL_Init)
            {
                if ((Active_CPUVoltage_OverrideMode) && (BTN_CPUOverride.IsChecked == true))
                {
                    change_CPUVoltage = false;
                }
                else
                {
                    change_CPUVoltage = true;
                }

                if (BTN_CPUOverride.IsChecked == true)
                {
                    CPUAdaptive_value.Visibility = Visibility.Hidden;
                    CPUoverride_override_value.Visibility = Visibility.Visible;
                    CPUoverride_offset_value.Visibility = Visibility.Visible;
                }
            }

        }

        private void BTN_CPUOverride_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The adaptive offset alone decides the flag, compared with the loaded offset.
        /// </summary>
        private void SL_CPUAdaptive_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_CPUAdaptive.Focus();
            if (SL_Init)
            {
                if (Active_CPUoffset != SL_CPUAdaptive.Value)
                {
                    change_CPUVoltage = true;
                }
                else
                {
                    change_CPUVoltage = false;
                }
            }

        }
        /// <summary>
        /// The flag clears only when both override sliders match their loaded values; any move away
        /// from the loaded override value sets it.
        /// </summary>
        private void SL_CPUoverride_override_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_CPUoverride_override.Focus();
            if (SL_Init)
            {
                if (Active_CPUoverride != SL_CPUoverride_override.Value)
                {
                    change_CPUVoltage = true;
                }
                else
                {
                    if (Active_CPUoverride_offset == SL_CPUoverride_offset.Value)
                    {
                        change_CPUVoltage = false;
                    }
                }
            }

        }


        /// <summary>
        /// Rebuilds the ratio choices when the reference clock changes, with the same slices as
        /// UpdateMemorySetUI, and marks the profile changed whatever value was picked.
        /// </summary>
        private void box_reference_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SL_Init)
            {
                int s = 0;
                int Count = 0;

                box_ratio.ItemsSource = "";
                if (box_reference.SelectedItem.ToString() == "1.00")
                {
                    s = ratio_SupportList.IndexOf(14);
                    Count = ratio_SupportList.IndexOf(31) - ratio_SupportList.IndexOf(14) + 1;
                }
                else
                {
                    s = ratio_SupportList.IndexOf(8);
                    Count = ratio_SupportList.IndexOf(20) - ratio_SupportList.IndexOf(8) + 1;
                }

                box_ratio.ItemsSource = ratio_SupportList.GetRange(s, Count);

                change_profile = true;
            }

        }

        /// <summary>
        /// Shows or hides the PL2 value, raises PL2 to at least PL1, and flags PL2 when the switch
        /// differs from its loaded state; the flag is not cleared here.
        /// </summary>
        private void BTN_PL2_EN_Click(object sender, RoutedEventArgs e)
        {

            if (BTN_PL2_EN.IsChecked == true)
            {
                powerlimit2_value.Visibility = Visibility.Visible;
            }
            else
            {
                powerlimit2_value.Visibility = Visibility.Hidden;
            }

            if (SL_Init)
            {
                if (SL_powerlimit2.Value < SL_powerlimit1.Value)
                {
                    SL_powerlimit2.Value = SL_powerlimit1.Value;
                }
                if (Active_PL2_EN != BTN_PL2_EN.IsChecked)
                {
                    
                    change_PL2 = true;
                }
            }
        }

        /// <summary>
        /// Processor page reloads the defaults through Update_CPUsetUI(true); memory page copies
        /// the first column. Save is enabled here, but Read_timer_Tick recomputes it from the
        /// change flags on its next animation tick.
        /// </summary>
        private void BTN_reset_Click(object sender, RoutedEventArgs e)
        {
            if (check_cpu.IsChecked == true)
            {
                Update_CPUsetUI(true);
                BTN_save.IsEnabled = true;
            }
            else
            {
                profile_custom_LoadDefault();
                BTN_save.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shared handler of the four profile radios, told apart by Name; only custom keeps the
        /// reference row and Reset. The profile counts as changed when its number differs from
        /// Active_profile. Example: loaded as 2 and custom picked gives 1 and a change.
        /// </summary>
        private void BTN_DIMMprofile(object sender, RoutedEventArgs e)
        {

            BTN_reset.Visibility = Visibility.Hidden;
            RadioButton rd = (RadioButton)sender;
            int name_int = 0;
            switch (rd.Name)
            {
                case "profile_default":
                    {
                        if (SP_T.Children.Contains(SP_T_reference))
                        {
                            SP_T.Children.Remove(SP_T_reference);
                        }
                        name_int = 0;
                        break;
                    }
                case "profile_custom":
                    {
                        if (!SP_T.Children.Contains(SP_T_reference))
                        {
                            SP_T.Children.Insert(0, SP_T_reference);
                        }
                        name_int = 1;
                        BTN_reset.Visibility = Visibility.Visible;
                        break;
                    }
                case "profile_XMP1":
                    {
                        if (SP_T.Children.Contains(SP_T_reference))
                        {
                            SP_T.Children.Remove(SP_T_reference);
                        }
                        name_int = 2;
                        break;
                    }
                case "profile_XMP2":
                    {
                        if (SP_T.Children.Contains(SP_T_reference))
                        {
                            SP_T.Children.Remove(SP_T_reference);
                        }
                        name_int = 3;
                        break;
                    }
            }
            if (Active_profile != name_int)
            {
                change_profile = true;
            }
            else
            {
                change_profile = false;
            }

        }

        /// <summary>
        /// Any change in a custom box marks the profile changed once the window is ready.
        /// </summary>
        private void box_tCustom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SL_Init)
            {
                change_profile = true;
            }
        }

        /// <summary>
        /// Mirror of the override handler: the flag clears only when both override sliders match
        /// their loaded values.
        /// </summary>
        private void SL_CPUoverride_offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_CPUoverride_offset.Focus();
            if (SL_Init)
            {
                if (Active_CPUoverride_offset != SL_CPUoverride_offset.Value)
                {
                    change_CPUVoltage = true;
                }
                else
                {
                    if (Active_CPUoverride == SL_CPUoverride_override.Value)
                    {
                        change_CPUVoltage = false;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Pushes ratios 3, 2 and 1 up so none ends below ratio 4.
        /// </summary>
        private void SL_ratio4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_ratio4.Focus();
            if (SL_Init)
            {
                if (SL_ratio4.Value > SL_ratio3.Value)
                {
                    SL_ratio3.Value = SL_ratio4.Value;
                }
                if (SL_ratio3.Value > SL_ratio2.Value)
                {
                    SL_ratio2.Value = SL_ratio3.Value;
                }
                if (SL_ratio2.Value > SL_ratio1.Value)
                {
                    SL_ratio1.Value = SL_ratio2.Value;
                }
                if (Active_R4 != SL_ratio4.Value)
                {
                    change_R4 = true;
                }
                else
                {
                    change_R4 = false;
                }
            }

            SL_ratio4.Focus();
        }

        /// <summary>
        /// Raising the cache ratio above ratio 1 raises ratio 1, so ratio 1 never ends below it.
        /// </summary>
        private void SL_Cratio_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_Cratio.Focus();
            if (SL_Init)
            {
                if (SL_Cratio.Value > SL_ratio1.Value)
                {
                    SL_ratio1.Value = SL_Cratio.Value;
                }
                if (Active_CR != SL_Cratio.Value)
                {
                    change_CR = true;
                }
                else
                {
                    change_CR = false;
                }
            }
        }

        /// <summary>
        /// PL2 is pushed up to PL1 so it never sits below it.
        /// </summary>
        private void SL_powerlimit1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_powerlimit1.Focus();

            if (SL_Init)
            {
                if (SL_powerlimit2.Value < SL_powerlimit1.Value)
                {
                    SL_powerlimit2.Value = SL_powerlimit1.Value;
                }
                if (Active_PL1 != SL_powerlimit1.Value)
                {
                    change_PL1 = true;
                }
                else
                {
                    change_PL1 = false;
                }

            }

            SL_powerlimit1.Focus();
        }

        /// <summary>
        /// Turns the slider's index back into a value: the one-item array holds the list from
        /// DataContext and the inner loop counts positions until j equals the index. Example: index
        /// 2 over 1, 2, 4, 8 shows 4.
        /// </summary>
        private void SL_powerlimittime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_powerlimittime.Focus();
            if(SL_Init)
            {
                if (Active_PLTime != SL_powerlimittime.Value)
                {
                    change_PLTime = true;
                }
                else
                {
                    change_PLTime = false;
                }

                object[] list = new object[] { SL_powerlimittime.DataContext };
                int j = 0;
                foreach (object l in list)
                {
                    foreach (decimal i in ((List<decimal>)l))
                    {
                        if (SL_powerlimittime.Value == j)
                        {
                            powerlimittime_value.Text = i.ToString();
                        }
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Lowering PL2 below PL1 pulls PL1 down only while PL2 is enabled.
        /// </summary>
        private void SL_powerlimit2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_powerlimit2.Focus();
            if (SL_Init)
            {
                if (SL_powerlimit2.Value < SL_powerlimit1.Value)
                {
                    if (BTN_PL2_EN.IsChecked == true)
                    {
                        SL_powerlimit1.Value = SL_powerlimit2.Value;
                    }

                }
                if (Active_PL2 != SL_powerlimit2.Value)
                {
                    change_PL2 = true;
                }
                else
                {
                    change_PL2 = false;
                }
            }
            SL_powerlimit2.Focus();
        }

        /// <summary>
        /// Skipped while the loaded VR value was the marker (-1); then only the Auto box decides
        /// the flag.
        /// </summary>
        private void SL_VRlimit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SL_VRlimit.Focus();
            if (SL_Init)
            {
                if (Active_VR != -1)
                {
                    if (Active_VR != SL_VRlimit.Value)
                    {
                        change_VR = true;
                    }
                    else
                    {
                        change_VR = false;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecking Auto re-enables the slider, which check_VRAuto_Checked disabled. The flag is
        /// set when the box state differs from the loaded one: loaded as Auto (-1) and now
        /// unchecked, or loaded with a number and now checked.
        /// </summary>
        private void check_VRAuto_Click(object sender, RoutedEventArgs e)
        {
            if (check_VRAuto.IsChecked == false)
            {
                grid_VRlimit.IsEnabled = true;
                VRlimit_value.Visibility = Visibility.Visible;
            }
            if (SL_Init)
            {
                if (Active_VR == -1)
                {
                    if (check_VRAuto.IsChecked == false)
                    {
                        change_VR = true;
                    }
                    else
                    {
                        change_VR = false;
                    }
                }
                else
                {
                    if (check_VRAuto.IsChecked == true)
                    {
                        change_VR = true;
                    }
                    else
                    {
                        change_VR = false;
                    }
                }
            }



        }
        private void check_VRAuto_Checked(object sender, RoutedEventArgs e)
        {
            grid_VRlimit.IsEnabled = false;
            VRlimit_value.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Stored as a string under HKCU\Software\hotkey; the getter parses it as Int16, with "0"
        /// when the value is absent.
        /// </summary>
        public int GPUMOC_Freq
        {
            get
            {
                return Convert.ToInt16(Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUMOC_Freq", "0").ToString());
            }
            set
            {
                Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUMOC_Freq", value.ToString());
            }
        }



        
        /// <summary>
        /// Memory page button: the first click shows the page and plays the slide; later clicks
        /// uncheck the processor button and slide, or hide the page when both buttons are off.
        /// Reset is visible only for the custom profile.
        /// </summary>
        private void page_check_memory_click(object sender, RoutedEventArgs e)
        {
            BTN_reset.Visibility = Visibility.Hidden;
            if (profile_custom.IsChecked == true)
            {
                BTN_reset.Visibility = Visibility.Visible;
            }
            else
            {
                BTN_reset.Visibility = Visibility.Hidden;
            }
            if (!page_isShow)
            {
                Storyboard s = (Storyboard)FindResource("Storyboard_pageShow");
                s.Begin(); //pageShow down

                Storyboard p = (Storyboard)FindResource("Storyboard_cpu2m");
                p.Begin();//check_memory up ; check_cpu down

                page_isShow = true;
            }
            else if (check_memory.IsChecked == true)
            {
                if (check_cpu.IsChecked == true)
                {
                    check_cpu.IsChecked = false;
                }
                Storyboard p = (Storyboard)FindResource("Storyboard_cpu2m");
                p.Begin();
            }
            else if (check_memory.IsChecked == false)
            {
                if (check_cpu.IsChecked == false)
                {
                    Storyboard s = (Storyboard)FindResource("Storyboard_pageHidden");
                    s.Begin();
                    page_isShow = false;
                }
            }
        }
        /// <summary>
        /// Mirror of page_check_memory_click for the processor page; Reset is always visible here.
        /// </summary>
        private void page_check_cpu_click(object sender, RoutedEventArgs e)
        {
            BTN_reset.Visibility = Visibility.Visible;
            if (!page_isShow)
            {
                Storyboard s = (Storyboard)FindResource("Storyboard_pageShow");
                s.Begin(); //pageShow down

                Storyboard p = (Storyboard)FindResource("Storyboard_m2cpu");
                p.Begin();//Check_memory down; check_cpu up

                page_isShow = true;
            }
            else if (check_cpu.IsChecked == true)
            {
                if (check_memory.IsChecked == true)
                {
                    check_memory.IsChecked = false;
                }
                Storyboard p = (Storyboard)FindResource("Storyboard_m2cpu");
                p.Begin();
            }
            else if (check_cpu.IsChecked == false)
            {
                if (check_memory.IsChecked == false)
                {
                    Storyboard s = (Storyboard)FindResource("Storyboard_pageHidden");
                    s.Begin();
                    page_isShow = false;
                }
            }
        }
        void BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the window on suspend and on resume; BeginInvoke runs Close on the window's
        /// dispatcher thread whichever thread raised the event.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                    if (e.Mode == Microsoft.Win32.PowerModes.Suspend)//pc either sleep or hibernate
                    {
                        Close();
                    }
                    else if (e.Mode == Microsoft.Win32.PowerModes.Resume)//resume from hibernation
                    {
                        Close();
                    }
                }));
        }

        private void TaskBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the custom title bar drag the window.
            DragMove();
        }

        private void BTN_SelectCard_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Bit 23 (0x800000) shows the processor page button and bit 24 (0x1000000) the memory one;
        /// a clear bit hides the button and sets its support field false. Example: 0x1800000 shows
        /// both.
        /// </summary>
        void Check_CPUOC_XMP_Support()
        {
            int flag = Convert.ToInt32(Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey", "WMI122", 0));

            if ((flag & 0x800000) == 0x800000)
            {
                CPU_OC_Support = true;
                check_cpu.Visibility = Visibility.Visible;
            }
            else
            {
                CPU_OC_Support = false;
                check_cpu.Visibility = Visibility.Hidden;
            }

            if ((flag & 0x1000000) == 0x1000000)
            {
                XMP_Support = true;
                check_memory.Visibility = Visibility.Visible;
            }
            else
            {
                XMP_Support = false;
                check_memory.Visibility = Visibility.Hidden;
            }
        }
    }




}
