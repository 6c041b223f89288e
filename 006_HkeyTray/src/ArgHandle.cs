/*
 * Turns hotkey and event codes, which arrive as strings, into actions on the machine: OSD pop-ups,
 * keyboard light, fan, touchpad, camera and airplane settings held on Global.myDevice and
 * Global.modebox, helper programs started or killed, power transitions and beep patterns. ArgCase
 * is the main entry point. It switches on the code, reads and writes the shared device and mode
 * state, and often checks CcPageStatus to decide whether an OSD is shown. CcCase maps a second set
 * of codes, each with a numeric value, onto device setters. The constructor wires up two Windows
 * Forms timers, which repeat the battery-low sound and the beep patterns until a stop code arrives
 * or ESS_Beep_stop is called. Both entry points catch and log every exception, so a failing step
 * ends only that one call.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Management;
using HkeyTray;
using NAudio.CoreAudioApi;
using System.Media;
using System.IO;

namespace HkeyTray
{
    /// <summary>
    /// Owns one OsdForm and the two timers, and keeps the chosen beep pattern in fields, so codes
    /// that start and stop a pattern must reach the same instance.
    /// </summary>
    class ArgHandle
    {
        #region Variables
        /// <summary>
        /// Power status is read fresh on each lid code "192"; only its AcOnLine field is used, to
        /// choose between the AC and battery lid actions.
        /// </summary>
        CallingVariations.NtPowerInformation SYSData;
        bool ACTION;
        /// <summary>
        /// Lid-close actions of the active plan for mains and battery: 1 suspends, 2 hibernates, 3
        /// shuts down, and any other value does nothing.
        /// </summary>
        int LIDACTIONAC, LIDACTIONDC;
        /// <summary>
        /// Identifier of the active power plan, passed to both lid-action lookups so the AC and DC
        /// values come from the same plan.
        /// </summary>
        byte PowerPlan;
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Sounds the PC speaker at the given frequency for dwDuration milliseconds and returns
        /// only when done, so each ESS_Beep tick holds the UI thread for the whole on time.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool Beep(int dwFreq, int dwDuration);
        /// <summary>
        /// Repeats Beeper while the battery-low alarm is on; it starts at 2500 ms and Beeper raises
        /// it to 3000 ms on the sound-card path.
        /// </summary>
        System.Windows.Forms.Timer D3E_Sound_Timer = new System.Windows.Forms.Timer();
        OsdForm osd = new OsdForm();
        /// <summary>
        /// Drives the repeating ESS beep pattern; ArgCase sets its Interval to the on time plus the
        /// off time.
        /// </summary>
        System.Windows.Forms.Timer ESS_Beep = new System.Windows.Forms.Timer();
        /// <summary>
        /// Pattern number taken from the bits above the low byte of the ESS codes.
        /// </summary>
        UInt32 BeepType;
        /// <summary>
        /// Milliseconds of tone and of silence in one pattern period.
        /// </summary>
        int Beep_ON_Time, Beep_OFF_Time;
        #endregion
        /// <summary>
        /// Only the sound timer gets a fixed interval here. ESS_Beep has none until a pattern code
        /// sets it, and neither timer runs until ArgCase enables it.
        /// </summary>
        public ArgHandle()
        {
            D3E_Sound_Timer.Interval = 2500;
            D3E_Sound_Timer.Tick += new EventHandler(D3E_Sound_Timer_Tick);
            ESS_Beep.Tick += new EventHandler(ESS_Beep_Tick);
        }

        /// <summary>
        /// Each tick replays the battery-low sound; only code "187" or ESS_Beep_stop ends the
        /// repeat.
        /// </summary>
        private void D3E_Sound_Timer_Tick(object sender, EventArgs e)
        {
            Beeper();
        }

        private void ESS_Beep_Tick(object sender, EventArgs e)
        {
            // The tone lasts only Beep_ON_Time and the rest of the Interval is the silent gap; for
            // example, 1000 on and 500 off give one beep every 1500 ms.
            Beep(1000, Beep_ON_Time); //Beep Func
        }
        /// <summary>
        /// Silences both repeating sounds at once, whereas code "187" stops only the first and "99"
        /// only the second.
        /// </summary>
        public void ESS_Beep_stop()
        {
            D3E_Sound_Timer.Stop();
            ESS_Beep.Stop();
        }

        /// <summary>
        /// Thin forwarders to the shared OsdForm, so brightness and volume pop-ups use the same
        /// form object as the hotkey OSDs.
        /// </summary>
        public void ShowBrightnessOsd(int value)
        {
            osd.ShowBrightness(value);
        }

        public void ShowVolumeOsd(int value)
        {
            osd.ShowVolume(value);
        }

        public void ShowVolumeMuteOsd()
        {
            osd.ShowVolumeMute();
        }

        /// <summary>
        /// Any status other than 1, including 0 or a negative value, shows the off image.
        /// </summary>
        public void ShowFlexikeyOsd(int iStatus)
        {
            if (iStatus == 1)
            {
                osd.ShowOsd(OsdForm.OsdImage.osd_combo_on);
                return;
            }
            osd.ShowOsd(OsdForm.OsdImage.osd_combo_off);
        }
        
        #region Arg Function
        /// <summary>
        /// Codes are matched as exact strings, so "61" and "061" differ, and an unknown code does
        /// nothing. Because the switch is the whole body, a case that returns instead of breaking
        /// skips nothing further. Any exception is logged with an "ArgCase_" prefix, and the
        /// remaining steps of that case are skipped.
        /// </summary>
        public void ArgCase(string log)
        {
            try
            {
                switch (log)
                {
                    case "192":
                        // Power status and plan are re-read on every lid event, so a plan change
                        // since the last event is honoured.
                        SYSData = CallingVariations.GetNtPowerInformation();
                        PowerPlan = CallingVariations.GetActivePowerPlan();
                        LIDACTIONAC = CallingVariations.GetLIDACTIONAC(PowerPlan);
                        LIDACTIONDC = CallingVariations.GetLIDACTIONDC(PowerPlan);
                        // An AcOnLine value of 1 selects the AC action; any other value falls to
                        // the battery action.
                        if (SYSData.AcOnLine == 1)
                        {
                            if (LIDACTIONAC == 1)
                            {
                                ACTION = false;
                                // With force false, applications may refuse the request; with
                                // disableWakeEvent false, wake events can still resume the
                                // machine.
                                Application.SetSuspendState(PowerState.Suspend, false, false);
                            }
                            else if (LIDACTIONAC == 2)
                            {
                                ACTION = false;
                                Application.SetSuspendState(PowerState.Hibernate, false, false);
                            }
                            else if (LIDACTIONAC == 3)
                            {
                                // Lid action values outside 1 to 3 leave this case without any
                                // power change.
                                CallingVariations.MySystemShutDown(2);
                            }
                        }
                        else
                        {
                            if (LIDACTIONDC == 1)
                            {
                                Application.SetSuspendState(PowerState.Suspend, false, false);
                            }
                            else if (LIDACTIONDC == 2)
                            {
                                ACTION = false;
                                Application.SetSuspendState(PowerState.Hibernate, false, false);
                            }
                            else if (LIDACTIONDC == 3)
                            {
                                ACTION = false;
                                CallingVariations.MySystemShutDown(2);
                            }
                        }
                        break;
                    case "061":
                        // The status is read once, before the branch, so both display paths use
                        // the same value; on the three-image path, values other than 0, 1 and 2
                        // show nothing.
                        int status1 = Global.myDevice.WhiteLedKb_Status;
                        if (Global.myDevice.Support6WhKb)
                        {
                            osd.ShowWhiteKbfor6(status1);
                            break;
                        }
                        switch (status1)
                        {
                            case 0:
                                osd.ShowOsd(OsdForm.OsdImage.osd_backlight_off);
                                break;
                            case 1:
                                osd.ShowOsd(OsdForm.OsdImage.osd_backlight_low);
                                break;
                            case 2:
                                osd.ShowOsd(OsdForm.OsdImage.osd_backlight_high);
                                break;
                            default:
                                break;
                        }
                        break;
                    case "102":
                        // On one product line, NBC1.exe with "1" runs only when the device check
                        // returns true; every other product runs it unconditionally. nbc.exe START
                        // runs in either case.
                        if (Global.myDevice.GarneliaProductName.Contains("N85HK"))
                        {
                            if (Global.myDevice.CheckAIDA64())
                                Global.wmi.FileExec("NBC1.exe", "1");
                        }
                        else
                            Global.wmi.FileExec("NBC1.exe", "1");
                        Process p = new Process();
                        p.StartInfo.FileName = "nbc.exe";
                        p.StartInfo.Arguments = "START";
                        p.StartInfo.CreateNoWindow = true;
                        p.StartInfo.UseShellExecute = false;
                        // The program is started without a window and its handle is closed at
                        // once; Close releases only this Process object, and the started program
                        // keeps running.
                        p.Start();
                        p.Close();
                        break;
                    case "103":
                        // Every running nbc process is killed before the stop commands. If the
                        // second Kill attempt also throws, the outer catch logs it and NBC1.exe
                        // "0" and nbc.exe STOP are not run.
                        Process[] nbc_process1 = Process.GetProcessesByName("nbc");
                        for (int i = 0; i < nbc_process1.Length; i++)
                        {
                            Process nbc = Process.GetProcessById(nbc_process1[i].Id);
                            try { nbc.Kill(); }
                            catch { nbc.Kill(); }
                        }
                        Global.wmi.FileExec("NBC1.exe", "0");
                        Process p3 = new Process();
                        p3.StartInfo.FileName = "nbc.exe";
                        p3.StartInfo.Arguments = "STOP";
                        p3.StartInfo.CreateNoWindow = true;
                        p3.StartInfo.UseShellExecute = false;
                        p3.Start();
                        p3.Close();
                        break;
                    case "104":
                        Global.myDevice.TriggerCheckAPP();
                        break;
                    case "105":
                        Global.myDevice.ReleaseCheckAPP();
                        break;
                    case "111":
                        // CPU and GPU requests exclude each other: the CPU trigger is set only
                        // while the GPU side is not running, and "109" mirrors this. A request
                        // made while the other side runs is dropped, not queued.
                        if (!Global.myDevice.NBC_GPU_Running) {
                            Global.myDevice.NBC_CPU_Trigger = true;
                            Global.myDevice.TriggerCheckAPP_New();
                        }
                        break;
                    case "80":
                        // While the GPU side runs, this code is ignored and NBC_CPU_Running stays
                        // set; otherwise the flag is cleared after the release.
                        if (!Global.myDevice.NBC_GPU_Running) {
                        Global.myDevice.ReleaseCheckAPP_New();
                        Global.myDevice.NBC_CPU_Running = false;
                        DebugLog.WriteDbgLog2Outlog("Release CPU NBC");
                        }
                        break;
                    case "89":
                        // The mode hotkey cycles quiet, power saving, performance, entertainment
                        // and back to quiet; a default variant counts as its plain mode, and any
                        // other mode jumps to quiet. When the control center page is not closed,
                        // nothing is switched and "Arg998^" plus the next mode is written to the
                        // outlog instead.
                        if (Global.myDevice.SupportFn_3)
                        {
							if(Global.modebox.CurrentMode.Equals(ModeBox.ModeType.quiet) || Global.modebox.CurrentMode.Equals(ModeBox.ModeType.def_quiet))
                            {
                                if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                                {
                                    osd.ShowOsd(OsdForm.OsdImage.bg_powerSaving);
                                    Global.myDevice.SwitchModeByHotkey(ModeBox.ModeType.pwrsaving, false);
                                }
                                else
                                    OutlogHandle.WriteOutlog("Arg998^pwrsaving");
                            }
                            else if (Global.modebox.CurrentMode.Equals(ModeBox.ModeType.pwrsaving) || Global.modebox.CurrentMode.Equals(ModeBox.ModeType.def_pwrsaving))
                            {
                                if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                                {
                                    osd.ShowOsd(OsdForm.OsdImage.bg_peformance);
                                    Global.myDevice.SwitchModeByHotkey(ModeBox.ModeType.performance, false);
                                }
                                else
                                    OutlogHandle.WriteOutlog("Arg998^performance");
                            }
                            else if (Global.modebox.CurrentMode.Equals(ModeBox.ModeType.performance) || Global.modebox.CurrentMode.Equals(ModeBox.ModeType.def_performance))
                            {
                                if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                                {
                                    osd.ShowOsd(OsdForm.OsdImage.bg_entetainment);
                                    Global.myDevice.SwitchModeByHotkey(ModeBox.ModeType.entertainment, false);
                                }
                                else
                                    OutlogHandle.WriteOutlog("Arg998^entertainment");
                            }
                            else
                            {
                                if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                                {
                                    osd.ShowOsd(OsdForm.OsdImage.bg_quiet);
                                    Global.myDevice.SwitchModeByHotkey(ModeBox.ModeType.quiet, false);
                                }
                                else
                                    OutlogHandle.WriteOutlog("Arg998^quiet");
                            }
                        }
                        break;
                    case "109":
                        if (!Global.myDevice.NBC_CPU_Running) {
                            Global.myDevice.NBC_GPU_Trigger = true;
                            Global.myDevice.TriggerCheckAPP_New();
                        }
                        break;
                    case "110":
                        if (!Global.myDevice.NBC_CPU_Running) {
                            Global.myDevice.ReleaseCheckAPP_New();
                            Global.myDevice.NBC_GPU_Running = false;
                            DebugLog.WriteDbgLog2Outlog("Release GPU NBC");
                        }
                        break;
					case "108":
                        OutlogHandle.WriteOutlog("rescan device");
                        Global.wmi.FileExec("rescan.exe", "");
                        break;
                    case "112":
                        // Auto fan sets both FanSpeed and its backup to "0". The OSD is skipped
                        // while the control center shows the system page, and the hardware call
                        // runs only where SupportFanAuto2OC is set.
                        if (Global.myDevice.FanSpeedSupport)
                        {
                            if (Global.myDevice.CcPageStatus != Global.CcPage.system)
                                osd.ShowOsd(OsdForm.OsdImage.osd_fan_speed_auto);
                            Global.modebox.FanSpeed = "0";
                            Global.modebox.FanSpeed_Backup = "0";
                            if (Global.myDevice.SupportFanAuto2OC)
                            {
								Global.myDevice.SetFullFanSpeed(0);
                            }
                        }
                        break;
                    case "113":
                        Global.wmi.FileExec("runwork.exe", "1");
                        break;
                    case "116":
                        // Codes "116" and "117" act the same. Where logo colour is supported, they
                        // toggle the logo zone; otherwise, on one product, they step the logo LED
                        // state and re-apply the stored keyboard brightness.
                        if (Global.myDevice.SupportLogoColor)
                            Global.myDevice.SetKbPartColorOnOff(Global.KbPart.logo);
                        else
                        {
                            if (Global.myDevice.GarneliaProductName == "W230ST")
                            {
                                UpdateLogoStatus();
                                Global.myDevice.SetWhiteLedKB_Brightness(Global.myDevice.WhiteLedKb_Status);
                            }
                        }
                        break;
                    case "117":
                        if (Global.myDevice.SupportLogoColor)
                            Global.myDevice.SetKbPartColorOnOff(Global.KbPart.logo);
                        else
                        {
                            if (Global.myDevice.GarneliaProductName == "W230ST")
                            {
                                UpdateLogoStatus();
                                Global.myDevice.SetWhiteLedKB_Brightness(Global.myDevice.WhiteLedKb_Status);
                            }
                        }
                        break;
                    case "119":
                        // The stop-charging setting is off again, as after an AC unplug under
                        // S4/S5 (see 136).
                        Global.myDevice.BatteryCharge = 0;
                        break;
                    case "123":
                        if (Global.myDevice.MacroKeySupport)
                        {
                            // Absent values read as "0". The off image shows only when both the
                            // keyboard and mouse values are "0", so one enabled device is enough
                            // for the on image.
                            string kbenable = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\ComboKey\\", "KbEnable", "0"));
                            string mouseenable = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\ComboKey\\", "MouseEnable", "0"));
                            if (kbenable == "0" && mouseenable == "0")
                                osd.ShowOsd(OsdForm.OsdImage.osd_combo_off);
                            else
                                osd.ShowOsd(OsdForm.OsdImage.osd_combo_on);
                        }
                        break;
                    case "124":
                        Global.myDevice.SetScreenRotateV();
                        break;
                    case "129":
                        // When the stored keyboard status is "0", SetKbStatus runs before the
                        // level change. The image shown is fixed to low here and to high in "130",
                        // whatever level results.
                        if (Global.modebox.LEDKB_Status == "0")
                            Global.myDevice.SetKbStatus();
                        Global.myDevice.SetKbBrightnessDown();
                        osd.ShowOsd(OsdForm.OsdImage.osd_backlight_low);
                        break;
                    // The direct levels 0 to 3 use the same status check before SetKbBrightness,
                    // but they show no OSD.
                    case "129_0":
                        if (Global.modebox.LEDKB_Status == "0")
                            Global.myDevice.SetKbStatus();
                        Global.myDevice.SetKbBrightness(0);
                        break;
                    case "129_1":
                        if (Global.modebox.LEDKB_Status == "0")
                            Global.myDevice.SetKbStatus();
                        Global.myDevice.SetKbBrightness(1);
                        break;
                    case "129_2":
                        if (Global.modebox.LEDKB_Status == "0")
                            Global.myDevice.SetKbStatus();
                        Global.myDevice.SetKbBrightness(2);
                        break;
                    case "129_3":
                        if (Global.modebox.LEDKB_Status == "0")
                            Global.myDevice.SetKbStatus();
                        Global.myDevice.SetKbBrightness(3);
                        break;
                    case "130":
                        if (Global.modebox.LEDKB_Status == "0")
                            Global.myDevice.SetKbStatus();
                        Global.myDevice.SetKbBrightnessUp();
                        osd.ShowOsd(OsdForm.OsdImage.osd_backlight_high);
                        break;
                    case "131":
                        // Works as a toggle. If any process of this name runs, the first one found
                        // is killed and ArgCase returns; only when none runs is OnKbColor set to
                        // "1" and the program started.
                        Process[] GameFeet = Process.GetProcessesByName("GameFeet");
                        for (int x = 0; x < GameFeet.Length; x++)
                        {
                            Process Game = Process.GetProcessById(GameFeet[x].Id);
                            Game.Kill();
                            return;
                        }
                        Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "OnKbColor", "1");
                        Process p1 = new Process();
                        p1.StartInfo.FileName = "GameFeet.exe";
                        p1.StartInfo.CreateNoWindow = true;
                        p1.StartInfo.UseShellExecute = false;
                        p1.Start();
                        p1.Close();
                        break;
                    case "132":
                        // Only "Win7" and "Win8" do anything; any other OSVersion value leaves
                        // this code without effect. The Win8 path opens the Recovery control panel
                        // item.
                        if (Global.myDevice.OSVersion == "Win7")
                        {
                            Process WinBackup = new Process();
                            WinBackup.StartInfo.FileName = "backup.exe";
                            WinBackup.StartInfo.CreateNoWindow = true;
                            WinBackup.StartInfo.UseShellExecute = false;
                            WinBackup.StartInfo.RedirectStandardInput = true;
                            WinBackup.StartInfo.RedirectStandardError = true;
                            WinBackup.Start();
                            WinBackup.Close();
                        }
                        else if (Global.myDevice.OSVersion == "Win8")
                        {
                            Process p2 = new Process();
                            p2.StartInfo.FileName = "control.exe";
                            p2.StartInfo.Arguments = "/name Microsoft.Recovery";
                            p2.Start();
                            p2.Close();
                        }
                        break;
                    case "135":
                        osd.ShowOsd(OsdForm.OsdImage.osd_battery_off);
                        // BatteryCharge 0 goes with the off image and 1 with the on image.
                        Global.myDevice.BatteryCharge = 0;
                        break;
                    case "136":
                        osd.ShowOsd(OsdForm.OsdImage.osd_battery_on);
                        Global.myDevice.BatteryCharge = 1;
                        // The modal MessageBox blocks this call until the user dismisses it.
                        MessageBox.Show("You should not unplug AC adapter under S4/S5. Otherwise the hot key setting for stop charging will be disabled.");
                        break;
                    case "137":
                        Global.myDevice.SetKbPartColorOnOff(Global.KbPart.volume);
                        break;
                    case "138":
						if (Global.myDevice.SupportWhiteLedKB)
                        {
                            // GetWhiteLedKb runs in both cases; the OSD flag is raised only when
                            // the control center is not on the device page.
                            if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                                Global.myDevice.ShowOSD_WhiteLedKB = true;
								Global.myDevice.GetWhiteLedKb();
                        }
                        else if (Global.myDevice.Support3LedKB)
                        {
                            // Three-zone keyboard cycle: a light with status "0" gets SetKbStatus
                            // first. Otherwise the level steps 0 to 1 to 2 to 3, and from 3 it is
                            // set to 0 and SetKbStatus is called. Backlight values outside "0" to
                            // "3" do nothing.
                            string backbt1 = Global.modebox.LEDKB_Backlight;
                            if (Global.modebox.LEDKB_Status == "0")
                            {
                                Global.myDevice.SetKbStatus();
                            }
                            else if (backbt1 == "0")
                            {
                                Global.myDevice.SetKbBrightness(1);
                            }
                            else if (backbt1 == "1")
                            {
                                Global.myDevice.SetKbBrightness(2);
                            }
                            else if (backbt1 == "2")
                            {
                                Global.myDevice.SetKbBrightness(3);
                            }
                            else if (backbt1 == "3")
                            {
                                Global.myDevice.SetKbBrightness(0);
                                Global.myDevice.SetKbStatus();
                            }
                        }
                        break;
                    case "139":
                        Global.myDevice.SetKbPartColorOnOff(Global.KbPart.left);
                        break;
                    case "140":
                        Global.myDevice.SetKbPartColorOnOff(Global.KbPart.mid);
                        break;
                    case "141":
                        Global.myDevice.SetKbPartColorOnOff(Global.KbPart.right);
                        break;
                    case "142":
                        Global.myDevice.SetKbPartColorOnOff(Global.KbPart.touchpad);
                        break;
                    case "143":
                        // Max fan stores "1" in FanSpeed and its backup; unlike "112", this case
                        // makes no hardware call.
                        if (Global.myDevice.FanSpeedSupport)
                        {
                            if (Global.myDevice.CcPageStatus != Global.CcPage.system)
                                osd.ShowOsd(OsdForm.OsdImage.osd_fan_speed_max);
                            Global.modebox.FanSpeed = "1";
                            Global.modebox.FanSpeed_Backup = "1";
                        }
                        break;
                    case "148":
                        // After starting displayswitch.exe, all processes are scanned and the
                        // first one named DisplaySwitch is brought to the foreground; if none is
                        // found, the case just ends.
                        Process displayswitch = new Process();
                        displayswitch.StartInfo.FileName = "displayswitch.exe";
                        displayswitch.StartInfo.CreateNoWindow = true;
                        displayswitch.StartInfo.UseShellExecute = false;
                        displayswitch.Start();
                        displayswitch.Close();
                        Process[] displayswitch_process = Process.GetProcesses();
                        for (int x = 0; x < displayswitch_process.Length; x++)
                        {
                            Process obj = displayswitch_process[x];
                            if (obj.ProcessName == "DisplaySwitch")
                            {
                                SetForegroundWindow(obj.MainWindowHandle);
                                return;
                            }
                        }
                        break;
                    case "149":
                        // Customer "100", a disabled control center or a loading page each make
                        // this key do nothing.
                        if(Global.modebox.Customer == "100")
                        {
                            break;
                        }
						if (!Global.myDevice.UseCCenter || Global.myDevice.CcPageStatus == Global.CcPage.loading)
                        {
                            break;
                        }
						// From closed, the program starts only if no start is pending. IsCcOpen
						// and IsCcOpening are set before the launch, so a second press meanwhile
						// is ignored.
						if (Global.myDevice.CcPageStatus==Global.CcPage.close)
                        {
                            if (!Global.myDevice.IsCcOpening)
                            {
                                Global.myDevice.IsCcOpen = true;
                                Global.myDevice.IsCcOpening = true;
                                Process cc = new Process();
                                cc.StartInfo.FileName = "ControlCenter.exe";
                                cc.StartInfo.CreateNoWindow = true;
                                cc.StartInfo.UseShellExecute = false;
                                cc.Start();
                                cc.Close();
                            }
                        }
                        else
                        {
                            // In any other page state, the first ControlCenter process is asked to
                            // close its main window, and this thread blocks until that process
                            // exits before the state becomes closed. If no process is found, the
                            // state is left as it was.
                            Process[] cc_process = Process.GetProcessesByName("ControlCenter");
                            for (int x = 0; x < cc_process.Length; x++)
                            {
                                Process obj = Process.GetProcessById(cc_process[x].Id);
                                obj.CloseMainWindow();
                                obj.WaitForExit();
                                Global.myDevice.CcPageStatus = Global.CcPage.close;
                                Global.myDevice.IsCcOpen = false;
                                return;
                            }
                        }
                        break;
                    case "155":
						// With a wireless slide switch, codes "155" and "156" report the touchpad
						// and set TouchPad_Status; otherwise they only show the wireless OSD.
						if (Global.myDevice.SupportWlanSlideSwitch)
                        {
                            osd.ShowOsd(OsdForm.OsdImage.osd_touchpad_off);
                            Global.myDevice.TouchPad_Status = 0;
                            break;
                        }
						osd.ShowOsd(OsdForm.OsdImage.osd_wireless_off);
                        break;
                    case "156":
						if (Global.myDevice.SupportWlanSlideSwitch)
                        {
                            osd.ShowOsd(OsdForm.OsdImage.osd_touchpad_on);
                            Global.myDevice.TouchPad_Status = 1;
                            break;
                        }
						osd.ShowOsd(OsdForm.OsdImage.osd_wireless_on);
                        break;
                    case "158":
						// Toggles the light on three-zone keyboards and shows the image for
						// LEDKB_Status, which is read after the toggle.
						if (!Global.myDevice.Support3LedKB)
							break;
						Global.myDevice.SetKbStatus();
						if (Global.modebox.LEDKB_Status == "1")
                            osd.ShowOsd(OsdForm.OsdImage.osd_backlight_on);
                        else
                            osd.ShowOsd(OsdForm.OsdImage.osd_backlight_off);
                        break;
                    case "159":
						if (!Global.myDevice.Support3LedKB)
							break;
                        // While a process of this name runs, SetKbLedOnOff4FxKey replaces
                        // SetKbStatus. The loop returns after its first match, so it acts as an
                        // any-running check.
                        Process[] GameFeet2= Process.GetProcessesByName("GameFeet");
                        for (int x = 0; x < GameFeet2.Length; x++)
                        {
                            Process Game = GameFeet2[x];
                            Global.myDevice.SetKbLedOnOff4FxKey();
                            if (Global.modebox.LEDKB_Status == "1")
                                osd.ShowOsd(OsdForm.OsdImage.osd_backlight_on);
                            else
                                osd.ShowOsd(OsdForm.OsdImage.osd_backlight_off);
							return;

                        }
                        Global.myDevice.SetKbStatus();
                        if (Global.modebox.LEDKB_Status == "1")
                            osd.ShowOsd(OsdForm.OsdImage.osd_backlight_on);
                        else
                            osd.ShowOsd(OsdForm.OsdImage.osd_backlight_off);
                        break;
                    case "164":
                        // Camera and docking OSDs are hidden only while the control center is on
                        // the device page; other pages still show them.
                        if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                            osd.ShowOsd(OsdForm.OsdImage.osd_camera_on);
                        break;
                    case "165":
                        if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                            osd.ShowOsd(OsdForm.OsdImage.osd_camera_off);
                        break;
                    case "166":
                        if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                            osd.ShowOsd(OsdForm.OsdImage.osd_docking_on);
                        break;
                    case "167":
                        if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                            osd.ShowOsd(OsdForm.OsdImage.osd_docking_off);
                        break;
                    case "184":
                        osd.ShowOsd(OsdForm.OsdImage.osd_gps_off);
                        break;
                    case "185":
                        osd.ShowOsd(OsdForm.OsdImage.osd_gps_on);
                        break;
                    case "186":
                        Beeper();
                        D3E_Sound_Timer.Enabled = true;
                        Global.myDevice.GetECBatteryLow(true);
                        try
                        {
                            // The sound plays at once and then on each timer tick. The PC speaker
                            // is unmuted only when PCbeep is 1, and errors from that call are
                            // ignored.
                            if (Global.myDevice.PCbeep == 1)
                            {
                                CallingVariations.pc_beep_Mute(false); // turn on pc speaker
                            }
                        }
                        catch
                        {
                        }
                        break;
                    case "187":
                        // Stopping the timer ends the repeat but does not cut off a sound that is
                        // already playing.
                        D3E_Sound_Timer.Enabled = false;
                        Global.myDevice.GetECBatteryLow(false);
                        try
                        {
                            if (Global.myDevice.PCbeep == 1)
                            {
                                CallingVariations.pc_beep_Mute(true); // turn off pc speaker
                            }
                        }
                        catch
                        {
                        }
                        break;
                    case "199":
                        // Num, Caps and Scroll Lock OSDs show only when the control center is
                        // fully closed, a stricter test than the device-page check used for the
                        // camera.
                        if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                            osd.ShowOsd(OsdForm.OsdImage.osd_num_off);
                        break;
                    case "200":
                        if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                            osd.ShowOsd(OsdForm.OsdImage.osd_num_on);
                        break;
                    case "201":
                        if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                            osd.ShowOsd(OsdForm.OsdImage.osd_caps_off);
                        break;
                    case "202":
                        if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                            osd.ShowOsd(OsdForm.OsdImage.osd_caps_on);
                        break;
                    case "203":
                        if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                            osd.ShowOsd(OsdForm.OsdImage.osd_scr_off);
                        break;
                    case "204":
                        if (Global.myDevice.CcPageStatus == Global.CcPage.close)
                            osd.ShowOsd(OsdForm.OsdImage.osd_scr_on);
                        break;
                    case "222":
                        osd.ShowOsd(OsdForm.OsdImage.osd_silent_on);
                        break;
                    case "223":
                        osd.ShowOsd(OsdForm.OsdImage.osd_silent_off);
                        break;
                    case "234":
                        osd.ShowOsd(OsdForm.OsdImage.osd_3g_off);
                        break;
                    case "235":
                        osd.ShowOsd(OsdForm.OsdImage.osd_3g_on);
                        break;
                    case "244":
                    case "245":
                    case "133":
                        // Three codes share one airplane toggle, which is skipped on "Win8". The
                        // OSD shows the state being switched to; for example, status 1 shows off
                        // and calls SetAirplaneMode(0).
                        if (Global.myDevice.OSVersion == "Win8")
                        {
                            break;
                        }
                        if (Global.myDevice.AirplaneMode_Status == 1)
                        {
                            osd.ShowOsd(OsdForm.OsdImage.osd_airplane_off);
                            Global.myDevice.SetAirplaneMode(0);
                        }
                        else
                        {
                            osd.ShowOsd(OsdForm.OsdImage.osd_airplane_on);
                            Global.myDevice.SetAirplaneMode(1);
                        }
                        break;
                    case "246":
                        // When WMI_6_CCD is "2", the camera codes are ignored and CCD_Status keeps
                        // its value.
                        if(Global.myDevice.WMI_6_CCD == "2")
                        {
                            break;
                        }
                        Global.myDevice.CCD_Status = 0;
                        if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                        {
                            osd.ShowOsd(OsdForm.OsdImage.osd_camera_off);
                        }
                        break;
                    case "247":
                        if(Global.myDevice.WMI_6_CCD == "2")
                        {
                            break;
                        }
                        Global.myDevice.CCD_Status = 1;
                        if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                        {
                            osd.ShowOsd(OsdForm.OsdImage.osd_camera_on);
                        }
                        break;
                    case "248":
                        // Tenkey status is tracked only on one product line or for customer "10".
                        if (Global.myDevice.GarneliaProductName.Contains("W652SH") || Global.modebox.Customer == "10")
                            Global.modebox.Tenkey_Status = "0";
                        break;
                    case "249":
                        if (Global.myDevice.GarneliaProductName.Contains("W652SH") || Global.modebox.Customer == "10")
                            Global.modebox.Tenkey_Status = "1";
                        break;
                    case "251":
                        if (Global.myDevice.OSVersion == "Win8")
                        {
                            break;
                        }
                        break;
                    case "252":
                        // Without I2C touchpad support, "252" means off and "253" means on. With
                        // support, both codes toggle from the state GetI2C_TP reports, so either
                        // key flips the pad.
                        if (!Global.myDevice.SupportI2C_TP)
                        {
                            if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                                osd.ShowOsd(OsdForm.OsdImage.osd_touchpad_off);
                            Global.myDevice.TouchPad_Status = 0;
                        }
                        else
                        {
                            if (Global.myDevice.GetI2C_TP())
                            {
                                Global.myDevice.SetI2C_TP(false);
                                if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                                    osd.ShowOsd(OsdForm.OsdImage.osd_touchpad_off);
                                Global.myDevice.TouchPad_Status = 0;
                            }
                            else
                            {
                                Global.myDevice.SetI2C_TP(true);
                                if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                                    osd.ShowOsd(OsdForm.OsdImage.osd_touchpad_on);
                                Global.myDevice.TouchPad_Status = 1;
                            }
                        }
                        break;
                    case "253":
                        if (!Global.myDevice.SupportI2C_TP)
                        {
                            if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                                osd.ShowOsd(OsdForm.OsdImage.osd_touchpad_on);
                            Global.myDevice.TouchPad_Status = 1;
                        }
                        else
                        {
                            if (Global.myDevice.GetI2C_TP())
                            {
                                Global.myDevice.SetI2C_TP(false);
                                if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                                    osd.ShowOsd(OsdForm.OsdImage.osd_touchpad_off);
                                Global.myDevice.TouchPad_Status = 0;
                            }
                            else
                            {
                                Global.myDevice.SetI2C_TP(true);
                                if (Global.myDevice.CcPageStatus != Global.CcPage.device)
                                    osd.ShowOsd(OsdForm.OsdImage.osd_touchpad_on);
                                Global.myDevice.TouchPad_Status = 1;
                            }
                        }
                        break;
                    case "125":
                        // The LED frame OSD appears only on a real change; for example, code "125"
                        // with the status already 1 stores 1 again without a pop-up.
                        if (Global.myDevice.SupportTPLEDframe)
                        {
                            if (Global.myDevice.CcPageStatus != Global.CcPage.device && Global.myDevice.TouchPad_LEDframe_Status != 1)
                                osd.ShowOsd(OsdForm.OsdImage.osd_tp_led_on);
                            Global.myDevice.TouchPad_LEDframe_Status = 1;
                        }
                        break;
                    case "126":
                        if (Global.myDevice.SupportTPLEDframe)
                        {
                            if (Global.myDevice.CcPageStatus != Global.CcPage.device && Global.myDevice.TouchPad_LEDframe_Status != 0)
                                osd.ShowOsd(OsdForm.OsdImage.osd_tp_led_off);
                            Global.myDevice.TouchPad_LEDframe_Status = 0;
                        }
                        break;
                    case "96":
                        // The WMI write happens only while a process of that name runs; otherwise
                        // the code is ignored.
                        if (Process.GetProcessesByName("FurMark").Length == 0)
                        {
                            break;
                        }
                        Global.wmi.SetWmi(0x79, 0x1000001);
                        break;
                    case "97":
                        // Sends the stored fan mode to the hardware. Mode "3" packs three custom
                        // values into one integer: full speed from bit 16, stop in bits 8 to 15,
                        // start in the low byte, so 100, 40 and 50 give 6553600 + 10240 + 50 =
                        // 6563890. Modes "2" and "4" are re-sent as they are, any other value
                        // becomes auto "0", and the backup then copies the result.
                        if (Global.modebox.FanSpeed == "3")
                        {
                            Global.myDevice.SetCustomFan((Convert.ToInt32(Global.modebox.FanFullSpeed) << 16) + (Convert.ToInt32(Global.modebox.FanStop) << 8) + Convert.ToInt32(Global.modebox.FanStart));
                        }
                        else if (Global.modebox.FanSpeed == "2")
                        {
                            Global.modebox.FanSpeed = "2";
                            Global.myDevice.SetFullFanSpeed(2);
                        }
                        else if (Global.modebox.FanSpeed == "4")
                        {
                            Global.modebox.FanSpeed = "4";
                            Global.myDevice.SetFullFanSpeed(4);
                        }
                        else
                        {
                            Global.modebox.FanSpeed = "0";
                            Global.myDevice.SetFullFanSpeed(0);
                        }
                        Global.modebox.FanSpeed_Backup = Global.modebox.FanSpeed;
                        break;
                    case "301":
                        osd.ShowOsd(OsdForm.OsdImage.osd_flexiaccess_on);
                        break;
                    case "302":
                        osd.ShowOsd(OsdForm.OsdImage.osd_flexiaccess_off);
                        Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "ClientName", "");
                        break;
                    case "303":
                        osd.ShowOsd(OsdForm.OsdImage.osd_gc_on);
                        break;
                    case "304":
                        osd.ShowOsd(OsdForm.OsdImage.osd_gc_off);
                        break;
                    case "106":
                        // This fan mode stores "5" without a FanSpeedSupport check and without a
                        // hardware call.
                        if (Global.myDevice.CcPageStatus != Global.CcPage.system)
                            osd.ShowOsd(OsdForm.OsdImage.osd_fan_speed_MaxQ);
                        Global.modebox.FanSpeed = "5";
                        Global.modebox.FanSpeed_Backup = "5";
                        break;
                    case "354":
                    case "610":
                    case "1122":
                    case "2146":
                    case "4194":
                    case "8290":
                    case "16482":
                    case "32866":
                        // While a pattern is sounding, new ESS codes are ignored until "99" or
                        // ESS_Beep_stop stops it.
                        if (ESS_Beep.Enabled)//beeping
                            return;
                        // All these codes share one low byte and carry the pattern above it: "354"
                        // is 0x162, so 354 >> 8 = 1; "610" gives 2 and "32866" gives 128.
                        BeepType = (Convert.ToUInt32(log) >> 8);
                        // Types 8, 16 and 128 have no pattern of their own and sound as type 1.
                        switch (BeepType)
                        {
                            case 1:
                                Beep_ON_Time = 1000;
                                Beep_OFF_Time = 1000;
                                break;
                            case 2:
                                Beep_ON_Time = 1000;
                                Beep_OFF_Time = 500;
                                break;
                            case 4:
                                Beep_ON_Time = 500;
                                Beep_OFF_Time = 2000;
                                break;
                            case 32:
                                Beep_ON_Time = 500;
                                Beep_OFF_Time = 2000;
                                break;
                            case 64:
                                Beep_ON_Time = 500;
                                Beep_OFF_Time = 1500;
                                break;
                            case 3:
                                break;
                            default:
                                Beep_ON_Time = 1000;
                                Beep_OFF_Time = 1000;
                                break;
                        }
                        // The Interval is on plus off; for example, type 4 gives 500 + 2000 = 2500
                        // ms, and the first beep comes one full Interval after Start.
                        ESS_Beep.Interval = Beep_ON_Time + Beep_OFF_Time;
                        ESS_Beep.Start();
                        break;
                    case "99":
                        ESS_Beep.Stop();
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteDbgLog("ArgCase_" + ex.Message);
            }
        }
        #endregion

        #region CcCase Function
        /// <summary>
        /// Sets the device feature chosen by arg to the numeric value. A value that is not a number
        /// or does not fit in Int16 makes Convert.ToInt16 throw, which is logged with "CcCase_" and
        /// changes nothing; an unknown arg is ignored.
        /// </summary>
        public void CcCase(string arg, string value)
        {
            try
            {
                switch (arg)
                {
                    case "21":
                        Global.myDevice.SetTenkey(Convert.ToInt16(value));
                        break;
                    case "30":
                        Global.myDevice.SetSilent(Convert.ToInt16(value));
                        break;
                    case "34":
                        Global.myDevice.SetCcd(Convert.ToInt16(value));
                        break;
                    case "42":
                        Global.myDevice.SetTouchPad(Convert.ToInt16(value));
                        break;
                    case "79":
                        Global.myDevice.SetEnergyStart(Convert.ToInt16(value));
                        break;
                    case "88":
                        Global.myDevice.SetDocking(Convert.ToInt16(value));
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteDbgLog("CcCase_" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Source 1 plays the beep resource through the sound card: it mutes the PC speaker,
        /// ignoring any error, runs mute_via_pcbeep.exe, unmutes the default playback device and
        /// sets the repeat to 3000 ms. Source 0 plays the silent resource instead.
        /// </summary>
        public void Beeper()
        {
            SoundPlayer sp = new SoundPlayer();
            if (Global.myDevice.PC_Beep_Source == 1)
             {
                D3E_Sound_Timer.Interval = 3000;
                sp.Stream = HkeyTray.Properties.Resources.beep; //load sound from recoures 
                try
                {
                    CallingVariations.pc_beep_Mute(true); // turn off pc speaker
                }
                catch
                {
                }
                Global.wmi.FileExec("mute_via_pcbeep.exe", "");
                // The enumerator and the endpoint are both disposed after the unmute; only the
                // default multimedia render device is changed.
                using (var enumerator = new MMDeviceEnumerator())
                using (var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia))//get system audio device
                {
                    device.AudioEndpointVolume.Mute = false;
                }
            }
            else if (Global.myDevice.PC_Beep_Source == 0)
            {
                sp.Stream = HkeyTray.Properties.Resources.nosound; //load sound from recoures 
            }
            sp.Play();  // основной метод, ассинхронно воспроизводит звук
        }
        /// <summary>
        /// These two methods only set flags on OsdForm; ArgCase does not read them itself.
        /// </summary>
        public void OsdSupport(bool bSupport)
        {
            osd.IsSupportOSD = bSupport;
        }
        public void LockOsd(bool bSupport)
        {
            osd.IsSupportLockOsd = bSupport;
        }

        /// <summary>
        /// Cycles the logo LED state 0, 1, 2 and back to 0; any value other than 2 is simply
        /// incremented, so 5 becomes 6.
        /// </summary>
        void UpdateLogoStatus()
        {
            int tempid = Global.modebox.LogoLedStatus;
            if (tempid == 2)
                tempid = 0;
            else
                tempid = tempid + 1;
            Global.modebox.LogoLedStatus = tempid;
        }
    }
}
