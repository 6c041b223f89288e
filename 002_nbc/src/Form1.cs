/*
 * Sets GPU clock locks, the core overclock offset and fan behaviour from a hardware id and from
 * which stress-test or benchmark processes are running. The constructor initialises the native GPU
 * API, then either runs StopSolution and exits on "STOP" or runs RunSolution. Form1_Load then
 * exits unless the solution is 2 or 4, and those keep polling: timer1 reruns RunSolution every 3 s
 * and timer2 refreshes benchmark status every 5 s. Settings are read from registry values under
 * HKCU\Software\hotkey. Fan and status commands go out as inLog entries of the form
 * "w_argNNN^value". The islock, isduty and AP_* fields carry state from one tick to the next.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;

namespace nbc
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// islock is true after SetLockFreq sent a nonzero core or memory value. isduty is true
        /// after the 3dmark06 branch forced a fan duty without a lock. Both decide whether solution
        /// 2 must undo its changes.
        /// </summary>
        bool islock, isduty, ICCevent;
        /// <summary>
        /// APPStatus keeps the last process bitmask without its high tag byte. gpuInitResult is the
        /// InitGPU_API return value, where 0 means usable.
        /// </summary>
        int SSID, solution, APPStatus,gpuInitResult;
        /// <summary>
        /// Refreshed from running processes by SetAPPStatus (first four) and SetBenchmarkStatus
        /// (last four) before they are read.
        /// </summary>
        bool AP_FurMark, AP_PRIME95, AP_AIDA64, AP_3dmark06, AP_3dmark11, AP_3dmark, AP_sysmark_2014,AP_cinebench_windows_64_bit;
        private static EventLog outlog = new EventLog();
        /// <summary>
        /// inLog receives the fan and process-status command entries. outlog only records start,
        /// stop and GPU init failures.
        /// </summary>
        private static EventLog inLog = new EventLog();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int InitGPU_API();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_GPU_OVERCLOCK(bool E_Over, int OC_GPU, int OC_M, int OC_V);
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_CoreOC(int index, int offset);
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_MEMOC(int index, int offset);
        [DllImport("NVGPU_DLL.dll")]
        public static extern void CloseGPU_API();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Overclock_range();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_Overclock_Max();
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_GPU_Number(int number);
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_VFOffset(int number, int vfPointIdx, int freqOffsetkHz);
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_ManualMode(int number);
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Set_LinearMode(int number);
        [DllImport("NVGPU_DLL.dll")]
        public static extern IntPtr Get_VFPointFile(string file_path);
        [DllImport("NVGPU_DLL.dll")]
        public static extern int Get_GPU_TotalNumber();
        [DllImport("NVGPU_DLL.dll")]
        public static extern void Lock_Pstate(int number, int pstateV);
        [DllImport("NVGPU_DLL.dll")]
        public static extern void Lock_Frequency(int GPUindex, int freqkHz);
        [DllImport("NVGPU_DLL.dll")]
        public static extern void Lock_Frequency_MEM(int GPUindex, int freqkHz);
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);
        private Timer check_underClock = new Timer();

        public Form1(string arg)
        {
            InitializeComponent();
            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log = "OutLog";
            inLog.Source = "PowerBiosServerSource";
            inLog.Log = "PowerBiosServerLog";
            // Must run before Run/StopSolution: a nonzero gpuInitResult makes every clock and overclock
            // call below a no-op, while fan and event-log writes still go out.
            gpuInitResult = InitGPU_API();
            if (gpuInitResult != 0)
            {
                outlog.WriteEntry("nbc_InitGPUAPI_Faill=" + gpuInitResult.ToString());
            }
            // Exit(0) ends the process inside the constructor, so on "STOP" the form is never
            // shown and Form1_Load never runs.
            if (arg == "STOP")
            {
                StopSolution(Get_solution_number());
                outlog.WriteEntry("NBC STOP");
                System.Environment.Exit(0);
            }
            else
            {
                outlog.WriteEntry("NBC START");
                RunSolution(Get_solution_number());
            }
        }
        /// <summary>
        /// Runs after the constructor has already applied the solution once. Solutions other than 2
        /// and 4 have nothing left to poll, so the process exits here.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.Hide();
            if ((Get_solution_number() != 2) && (Get_solution_number() != 4))
            {
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Maps the registry "pci_id" value to a solution number 1–4, and any other id to 0. If the
        /// hotkey key is absent, GetValue returns null and Convert.ToInt32 yields 0, which gives
        /// solution 0. A non-numeric string throws FormatException.
        /// </summary>
        private int Get_solution_number()
        {
            SSID = Convert.ToInt32(Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "pci_id", "0"));
            switch (SSID)
            {
                case 25680:
                case 34051:
                    return 1;
                case 29954:
                case 29955:
                case 29956:
                case 29957:
                case 29958:
                case 29959:
                case 30466:
                case 30467:
                case 30468:
                case 30469:
                case 30470:
                case 30471:
                case 30472:
                    return 3;
                case 34058:
                case 34059:
                    return 2;
                case 1877:
                    return 4;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// SetAPPStatus runs first, so every branch tests the process flags as they are now; for
        /// solution 2 this happens on each timer1 tick.
        /// </summary>
        private void RunSolution(int number)
        {
            SetAPPStatus();
            switch (number)
            {
                case 1:
                    // The stress case needs FurMark together with PRIME95 or AIDA64. FurMark alone
                    // or PRIME95 with AIDA64 takes the else path.
                    if ((AP_FurMark && AP_PRIME95) || (AP_FurMark && AP_AIDA64))
                    {
                        SetGPUOC_On(false);
                        SetLockFreq(1050, 0);
                    }
                    else
                    {
                        SetGPUOC_On(true);
                        SetLockFreq(0, 0);
                    }
                    break;
                case 2:
                    if ((AP_FurMark && AP_PRIME95) || (AP_FurMark && AP_AIDA64))
                    {
                        // islock stops the lock and fan duty from being re-sent every 3 s. If GPU
                        // init failed, SetLockFreq returns without setting islock, so the duty
                        // entry is written on every tick.
                        if (!islock)
                        {
                            SetLockFreq(1050, 0);
                            // Duties pack low byte first, so (0xd6, 0xcc, 0, 0) becomes 0xccd6 =
                            // 52438.
                            SetFanDuty(0xd6, 0xcc, 0x00, 0x00);
                        }
                    }
                    else if (AP_3dmark06)
                    {
                        SetFanDuty(0xd6, 0xcc, 0x00, 0x00);
                        // The duty is forced without a lock, so isduty marks it for the return
                        // to fan auto.
                        isduty = true;
                    }
                    else if (islock || isduty)
                    {
                        // Reached once neither condition holds. Locks of 0 clear islock, and
                        // isduty is cleared after fan auto so this cleanup runs only once.
                        SetLockFreq(0, 0);
                        SetFanAuto();
                        isduty = false;
                    }
                    // Start on a timer that is already running leaves it running, so calls on
                    // later ticks change nothing.
                    timer1.Start();
                    break;
                case 3:
                    if ((AP_FurMark && AP_PRIME95) || (AP_FurMark && AP_AIDA64))
                    {
                        SetGPUOC_On(false);
                        // Unlike solutions 1 and 2, this case also locks memory and forces the fan
                        // to max.
                        SetLockFreq(1650, 400);
                        SetFanMax(true);
                    }
                    else
                    {
                        SetGPUOC_On(true);
                        SetLockFreq(0, 0);
                        SetFanMax(false);
                    }
                    break;
                case 4:
                    // Only reports benchmark processes; no clock or fan change is made for
                    // solution 4.
                    SetBenchmarkStatus();
                    timer2.Start();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Undoes what RunSolution may have left in place. Solution 2 does not restore the
        /// overclock offset, since its run path never changes it.
        /// </summary>
        private void StopSolution(int number)
        {
            switch (number)
            {
                case 1:
                    SetGPUOC_On(true);
                    SetLockFreq(0, 0);
                    SetFanMax(false);
                    break;
                case 2:
                    SetAPPStatusOff();
                    SetLockFreq(0, 0);
                    SetFanAuto();
                    break;
                case 3:
                    SetGPUOC_On(true);
                    SetLockFreq(0, 0);
                    SetFanMax(false);
                    break;
                // Solution 4 and unknown ids land here and only restore the core overclock.
                default:
                    SetGPUOC_On(true);
                    break;
            }
        }
        /// <summary>
        /// Affects GPU index 0 only. Turning on restores the saved GPUOC_Freq offset only when
        /// GPUOC_Status is nonzero; otherwise the offset is left as it is. Turning off writes
        /// offset 0.
        /// </summary>
        private void SetGPUOC_On(bool ON)
        {
            if (gpuInitResult != 0)
            {
                return;
            }
            if (ON == true)
            {
                if (GPUOC_Status != 0)
                {
                    Set_CoreOC(0, GPUOC_Freq);
                }
            }
            else
            {
                Set_CoreOC(0, 0);
            }
        }
        /// <summary>
        /// Locks the core and memory of GPU 0, and of GPU 1 when at least two GPUs are reported;
        /// GPUs beyond index 1 are not touched. Passing (0, 0) is how callers release the lock.
        /// </summary>
        private void SetLockFreq(int CORE, int VRAM)
        {
            if (gpuInitResult != 0)
            {
                return;
            }
            Lock_Frequency(0, CORE);
            Lock_Frequency_MEM(0, VRAM);
            if (Get_GPU_TotalNumber() > 1)
            {
                Lock_Frequency(1, CORE);
                Lock_Frequency_MEM(1, VRAM);
            }
            // islock tracks the last request, not whether the native calls succeeded, because
            // their results are not returned.
            if (CORE != 0 || VRAM != 0)
                islock = true;
            else
                islock = false;
        }
        /// <summary>
        /// With Max the fixed entry is written and the method returns without SetFanAuto. Otherwise
        /// the FanSpeed setting picks what is written, and SetFanAuto always follows; a FanSpeed of
        /// 1 or above 4 writes only the auto entry.
        /// </summary>
        private void SetFanMax(bool Max)
        {
            int arg121 = 0;
            if (Max == true)
            {
                inLog.WriteEntry("w_arg121^16777217");
                return;
            }
            else
            {
                arg121 = FanSpeed;
                if (FanSpeed == 0)
                {
                    inLog.WriteEntry("w_arg121^16777216");
                }
                else if (FanSpeed == 2)
                {
                    inLog.WriteEntry("w_arg121^16777218");
                    // Scales a 0–100 percentage to 0–255, e.g. 50 gives 127.5, which Math.Round
                    // takes to even, 128; after the OR the value is 234881152.
                    arg121 = (int)Math.Round(255 * (GPUFanOffset / 100d), 0);
                    arg121 = arg121 | 0x0E000000;
                    inLog.WriteEntry("w_arg121^" + arg121);
                }
                else if (FanSpeed == 3)
                {
                    // Packs full speed, stop and start into bytes 2, 1 and 0. For example 100, 30
                    // and 40 give 6561320, and the OR brings it to 124001832. Each field fits its
                    // byte only for values 0–255, because + carries into the next byte.
                    arg121 = (FanFullSpeed << 16) + (FanStop << 8) + FanStart;
                    arg121 = arg121 | 0x07000000;
                    inLog.WriteEntry("w_arg121^" + arg121);
                }
                else if (FanSpeed == 4)
                {
                    inLog.WriteEntry("w_arg121^16777219");
                }
            }
            SetFanAuto();
        }
        private void SetFanDuty(int duty1, int duty2, int duty3, int duty4)
        {
            int arg104 = (duty4 << 24) + (duty3 << 16) + (duty2 << 8) + duty1;
            inLog.WriteEntry("w_arg104^" + arg104);
        }
        private void SetFanAuto()
        {
            inLog.WriteEntry("w_arg105^15");
        }
        /// <summary>
        /// Returns 1 if at least one process with that name (no ".exe") exists, else 0, so the
        /// result can be shifted straight into a bitmask.
        /// </summary>
        private int check_app(string procName)
        {
            Process[] processes = Process.GetProcessesByName(procName);
            for (int i = 0; i < processes.Length; i++)
            {
                return 1;
            }
            return 0;
        }
        private void SetAPPStatus()
        {
            int appPro = 0;
            appPro = check_app("FurMark");
            appPro = appPro | (check_app("PRIME95") << 1);
            appPro = appPro | (check_app("AIDA64") << 2);
            // Bits 3 and 4 stay 0. FurMark with AIDA64 gives 0b101 = 5, written as 0x17000005 =
            // 385875973.
            appPro = appPro | (check_app("3dmark06") << 5);
            APPStatus = appPro;
            appPro = 0x17000000 | appPro;
            inLog.WriteEntry("w_arg121^" + appPro.ToString());
            // The flags are read back from the tagged value, which leaves the low bits unchanged.
            if ((appPro & 0x01) == 1)
            {
                AP_FurMark = true;
            }
            else
            {
                AP_FurMark = false;
            }
            if (((appPro >> 1) & 0x01) == 1)
            {
                AP_PRIME95 = true;
            }
            else
            {
                AP_PRIME95 = false;
            }
            if (((appPro >> 2) & 0x01) == 1)
            {
                AP_AIDA64 = true;
            }
            else
            {
                AP_AIDA64 = false;
            }
            if (((appPro >> 5) & 0x01) == 1)
            {
                AP_3dmark06 = true;
            }
            else
            {
                AP_3dmark06 = false;
            }
        }
        /// <summary>
        /// Sends the same tag as SetAPPStatus with every bit cleared, 0x17000000 = 385875968, so
        /// the listener sees no stress apps.
        /// </summary>
        private void SetAPPStatusOff()
        {
            int appPro = 0;
            APPStatus = appPro;
            appPro = 0x17000000 | appPro;
            inLog.WriteEntry("w_arg121^" + appPro.ToString());

        }
        /// <summary>
        /// Bits: 0 3dmark11, 1 3dmark, 2 cinebench, 3 sysmark 2014, under tag 0x19000000. With only
        /// cinebench running, the value is 0x19000004.
        /// </summary>
        private void SetBenchmarkStatus()
        {
            int appPro = 0;
            appPro = check_app("3dmark11");
            appPro = appPro | (check_app("3dmark") << 1);
            appPro = appPro | (check_app("sysmark 2014") << 3);
            appPro = appPro | (check_app("cinebench windows 64 bit") << 2);
            APPStatus = appPro;
            appPro = 0x19000000 | appPro;
            inLog.WriteEntry("w_arg121^" + appPro.ToString());
            if ((appPro & 0x01) == 1)
            {
                AP_3dmark11 = true;
            }
            else
            {
                AP_3dmark11 = false;
            }
            if (((appPro >> 1) & 0x01) == 1)
            {
                AP_3dmark = true;
            }
            else
            {
                AP_3dmark = false;
            }
            if (((appPro >> 2) & 0x01) == 1)
            {
                AP_cinebench_windows_64_bit = true;
            }
            else
            {
                AP_cinebench_windows_64_bit = false;
            }
            if (((appPro >> 3) & 0x01) == 1)
            {
                AP_sysmark_2014 = true;
            }
            else
            {
                AP_sysmark_2014 = false;
            }
        }
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }
        public int GPUOC_Freq
        {
            // An empty string reads as 0. Convert.ToInt16 throws on non-numeric text or on values
            // outside -32768..32767. The setter stores the value as a string.
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUOC_Freq", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUOC_Freq", value.ToString()); }
        }
        public int GPUOC2_Freq
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUOC2_Freq", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUOC2_Freq", value.ToString()); }
        }
        public int GPUMOC_Freq
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUMOC_Freq", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUMOC_Freq", value.ToString()); }
        }
        public int GPUMOC2_Freq
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUMOC2_Freq", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUMOC2_Freq", value.ToString()); }
        }
        public int GPUOC_Status
        {
            // Unlike the other getters, this one uses Convert.ToString, so a missing hotkey key
            // gives an empty string and reads as 0.
            get { string s = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUOC_Status", "0")); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUOC_Status", value.ToString()); }
        }
        public int GPUOC2_Status
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUOC2_Status", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUOC2_Status", value.ToString()); }
        }
        public int GPUFanOffset
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUFanOffset", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "GPUFanOffset", value.ToString()); }
        }
        public int FanSpeed
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanSpeed", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanSpeed", value.ToString()); }
        }
        public int FanFullSpeed
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanFullSpeed", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanFullSpeed", value.ToString()); }
        }
        public int FanStop
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanStop", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanStop", value.ToString()); }
        }
        public int FanStart
        {
            get { string s = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanStart", "0").ToString(); if (s == "") { s = "0"; } return Convert.ToInt16(s); }
            set { Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanStart", value.ToString()); }
        }
        /// <summary>
        /// Re-reads the hardware id and repeats the whole solution, including a fresh
        /// process-status entry, on every 3 s tick.
        /// </summary>
        private void timer1_Tick_1(object sender, EventArgs e)
        {
            RunSolution(Get_solution_number());
        }
        /// <summary>
        /// Only refreshes the benchmark bitmask entry every 5 s; no clocks or fans change.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            SetBenchmarkStatus();
        }
    }
}
