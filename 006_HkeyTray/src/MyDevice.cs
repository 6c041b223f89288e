using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace HkeyTray
{
    /// <summary>
    /// The model's capabilities and the device state that ArgHandle reads and changes. Capabilities
    /// are the hotkey\&lt;name&gt; values "1"; stored state is read from and written to hotkey\&lt;name&gt;
    /// on each access. Commands whose firmware code the suite knows go through Global.wmi; the
    /// others keep the new state in its registry value, where the other programs read it.
    /// </summary>
    class MyDevice
    {
        const string Hotkey = @"HKEY_CURRENT_USER\Software\hotkey\";
        const string LedKb = @"HKEY_CURRENT_USER\Software\hotkey\LEDKB\";

        static bool Supports(string name)
        {
            return Convert.ToString(Registry.GetValue(Hotkey, name, "0")) == "1";
        }
        static string GetString(string name)
        {
            return Convert.ToString(Registry.GetValue(Hotkey, name, ""));
        }
        static int GetInt(string name)
        {
            string s = Convert.ToString(Registry.GetValue(Hotkey, name, "0"));
            if (s == "") { s = "0"; }
            return Convert.ToInt32(s);
        }
        static void SetInt(string name, int value)
        {
            Registry.SetValue(Hotkey, name, value.ToString());
        }

        #region Capabilities
        public bool Support6WhKb { get { return Supports("Support6WhKb"); } }
        public bool SupportFn_3 { get { return Supports("SupportFn_3"); } }
        public bool FanSpeedSupport { get { return Supports("FanSpeedSupport"); } }
        public bool SupportFanAuto2OC { get { return Supports("SupportFanAuto2OC"); } }
        public bool SupportLogoColor { get { return Supports("SupportLogoColor"); } }
        public bool MacroKeySupport { get { return Supports("MacroKeySupport"); } }
        public bool SupportWhiteLedKB { get { return Supports("SupportWhiteLedKB"); } }
        public bool Support3LedKB { get { return Supports("Support3LedKB"); } }
        public bool UseCCenter { get { return Supports("UseCCenter"); } }
        public bool SupportWlanSlideSwitch { get { return Supports("SupportWlanSlideSwitch"); } }
        public bool SupportI2C_TP { get { return Supports("SupportI2C_TP"); } }
        public bool SupportTPLEDframe { get { return Supports("SupportTPLEDframe"); } }
        #endregion

        #region Run-time state
        public bool NBC_CPU_Running, NBC_GPU_Running, NBC_CPU_Trigger, NBC_GPU_Trigger;
        public bool IsCcOpen, IsCcOpening, ShowOSD_WhiteLedKB;
        /// <summary>
        /// Shows the white keyboard level as code 061 does; the tray points it at that path.
        /// </summary>
        public Action ShowWhiteLedKbOsd;
        public Global.CcPage CcPageStatus = Global.CcPage.close;
        #endregion

        #region Stored state
        public string GarneliaProductName { get { return GetString("GarneliaProductName"); } }
        public string OSVersion { get { return GetString("OSVersion"); } }
        public string WMI_6_CCD { get { return GetString("WMI_6_CCD"); } }
        public int WhiteLedKb_Status { get { return GetInt("WhiteLedKb_Status"); } set { SetInt("WhiteLedKb_Status", value); } }
        public int BatteryCharge { get { return GetInt("BatteryCharge"); } set { SetInt("BatteryCharge", value); } }
        public int TouchPad_Status { get { return GetInt("TouchPad_Status"); } set { SetInt("TouchPad_Status", value); } }
        public int TouchPad_LEDframe_Status { get { return GetInt("TouchPad_LEDframe_Status"); } set { SetInt("TouchPad_LEDframe_Status", value); } }
        public int PCbeep { get { return GetInt("PCbeep"); } set { SetInt("PCbeep", value); } }
        public int PC_Beep_Source { get { return GetInt("PC_Beep_Source"); } set { SetInt("PC_Beep_Source", value); } }
        public int AirplaneMode_Status { get { return GetInt("AirplaneMode_Status"); } set { SetInt("AirplaneMode_Status", value); } }
        public int CCD_Status { get { return GetInt("CCD_Status"); } set { SetInt("CCD_Status", value); } }
        #endregion

        #region Stress-test check (nbc)
        public bool CheckAIDA64()
        {
            return Process.GetProcessesByName("AIDA64").Length > 0;
        }

        /// <summary>
        /// Hands the stress-program check to nbc, started as code 102 starts it.
        /// </summary>
        public void TriggerCheckAPP()
        {
            StartNbc("START");
        }

        /// <summary>
        /// Ends a running nbc and undoes its settings, as code 103 does.
        /// </summary>
        public void ReleaseCheckAPP()
        {
            foreach (Process nbc in Process.GetProcessesByName("nbc"))
            {
                nbc.Kill();
            }
            StartNbc("STOP");
        }

        public void TriggerCheckAPP_New()
        {
            if (NBC_CPU_Trigger)
            {
                NBC_CPU_Trigger = false;
                NBC_CPU_Running = true;
            }
            if (NBC_GPU_Trigger)
            {
                NBC_GPU_Trigger = false;
                NBC_GPU_Running = true;
            }
            TriggerCheckAPP();
        }

        public void ReleaseCheckAPP_New()
        {
            ReleaseCheckAPP();
        }

        void StartNbc(string arg)
        {
            Process p = new Process();
            p.StartInfo.FileName = "nbc.exe";
            p.StartInfo.Arguments = arg;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.Start();
            p.Close();
        }
        #endregion

        #region Mode and fan
        /// <summary>
        /// Stores the mode and applies the fan setting kept for it. The hotkey passes false for
        /// the second argument, which changes nothing here.
        /// </summary>
        public void SwitchModeByHotkey(ModeBox.ModeType mode, bool bFromCc)
        {
            Global.modebox.CurrentMode = mode;
            if (Global.modebox.FanSpeed == "3")
                SetCustomFan((Convert.ToInt32(Global.modebox.FanFullSpeed) << 16) + (Convert.ToInt32(Global.modebox.FanStop) << 8) + Convert.ToInt32(Global.modebox.FanStart));
            else
                SetFullFanSpeed(Convert.ToInt32(Global.modebox.FanSpeed));
        }

        public void SetFullFanSpeed(int data)
        {
            Global.wmi.SetFullFanSpeed(data);
        }

        public void SetCustomFan(int data)
        {
            Global.wmi.SetCustomFan(data);
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// Turns the LED keyboard on or off.
        /// </summary>
        public void SetKbStatus()
        {
            Global.modebox.LEDKB_Status = Global.modebox.LEDKB_Status == "0" ? "1" : "0";
        }

        /// <summary>
        /// While GameFeet runs, the Fn key turns the LED keyboard on or off the same way.
        /// </summary>
        public void SetKbLedOnOff4FxKey()
        {
            SetKbStatus();
        }

        /// <summary>
        /// LED keyboard brightness, 0 to 3.
        /// </summary>
        public void SetKbBrightness(int level)
        {
            Global.modebox.LEDKB_Backlight = level.ToString();
        }

        public void SetKbBrightnessUp()
        {
            SetKbBrightness(Math.Min(Convert.ToInt32(Global.modebox.LEDKB_Backlight) + 1, 3));
        }

        public void SetKbBrightnessDown()
        {
            SetKbBrightness(Math.Max(Convert.ToInt32(Global.modebox.LEDKB_Backlight) - 1, 0));
        }

        /// <summary>
        /// Turns one part of the LED keyboard on or off; "1" is on, and a part is on until turned off.
        /// </summary>
        public void SetKbPartColorOnOff(Global.KbPart part)
        {
            string on = Convert.ToString(Registry.GetValue(LedKb, part.ToString(), "1"));
            Registry.SetValue(LedKb, part.ToString(), on == "1" ? "0" : "1");
        }

        /// <summary>
        /// White keyboard backlight level, sent to the firmware as QueKb sends it (w_arg39).
        /// </summary>
        public void SetWhiteLedKB_Brightness(int level)
        {
            WhiteLedKb_Status = level;
            Global.wmi.SetWmi(39, level);
        }

        /// <summary>
        /// The level as the firmware keeps it (WhiteLedKb_Status); while ShowOSD_WhiteLedKB is set it is
        /// shown once.
        /// </summary>
        public int GetWhiteLedKb()
        {
            if (ShowOSD_WhiteLedKB)
            {
                ShowOSD_WhiteLedKB = false;
                ShowWhiteLedKbOsd();
            }
            return WhiteLedKb_Status;
        }
        #endregion

        #region Other devices
        /// <summary>
        /// Flips the screen between its normal and vertical orientation.
        /// </summary>
        public void SetScreenRotateV()
        {
            SetInt("ScreenRotateV", GetInt("ScreenRotateV") == 0 ? 1 : 0);
        }

        public void SetAirplaneMode(int status)
        {
            AirplaneMode_Status = status;
        }

        public bool GetI2C_TP()
        {
            return TouchPad_Status != 0;
        }

        public void SetI2C_TP(bool on)
        {
            TouchPad_Status = on ? 1 : 0;
        }

        public void GetECBatteryLow(bool low)
        {
            SetInt("ECBatteryLow", low ? 1 : 0);
        }
        #endregion

        #region Control center
        public void SetTenkey(short value) { Global.modebox.Tenkey_Status = value.ToString(); }
        public void SetSilent(short value) { SetInt("Silent_Status", value); }
        public void SetCcd(short value) { CCD_Status = value; }
        public void SetTouchPad(short value) { TouchPad_Status = value; }
        public void SetEnergyStart(short value) { SetInt("EnergyStart_Status", value); }
        public void SetDocking(short value) { SetInt("Docking_Status", value); }
        #endregion
    }
}
