/*
 * Runs HkeyTray.exe end to end on a Machine and checks what it does with the hotkey and
 * control-center entries that the firmware service writes to OutLog as "Arg<n>^<value>", hotkey
 * codes going in as Arg001. Tray seeds HKCU\Software\hotkey from name/value pairs, starts the tray
 * and repeats Arg997^1 until the tray prints the image osd_combo_on, which is taken as the sign
 * that it is reading the log. Each test then writes entries and polls three effects: stdout lines
 * "OSD <image>", registry values under the hotkey key, and the PowerBiosServerLog entries the tray
 * sends to the firmware. Every wait is a bounded poll, so a missing effect fails with a timeout
 * that names what was awaited.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// HkeyTray started from out/ as its users start it, with hotkey codes written to OutLog as the
    /// firmware service writes them.
    /// </summary>
    public class HkeyTrayTests
    {
        /// <summary>
        /// Every registry name in these tests is relative to this HKCU key.
        /// </summary>
        const string Hotkey = @"Software\hotkey";
        const string Balanced = "381b4222-f694-41f0-9685-ff5bb260df2e";

        /// <summary>Starts the tray on a machine whose registry <paramref name="setUp"/> wrote, and waits until it listens.</summary>
        static Machine Tray(params string[] values)
        {
            var m = new Machine();
            // Values come in pairs, name then value; a name with a backslash is split at its last
            // one, so "pwrsaving\\FanSpeed","2" sets FanSpeed=2 under Software\hotkey\pwrsaving.
            for (int i = 0; i < values.Length; i += 2)
            {
                int slash = values[i].LastIndexOf('\\');
                m.SetRegistry(Hotkey + (slash < 0 ? "" : "\\" + values[i].Substring(0, slash)), values[i].Substring(slash + 1), values[i + 1]);
            }
            // The log already holds an entry before the tray starts.
            m.WriteLog("OutLog", "PowerBIOSServer_Out", "Arg000^0");
            var tray = m.Start("HkeyTray.exe", "");
            var end = DateTime.Now.AddSeconds(20);
            // Writes Arg997^1 again every half second until its OSD shows, and fails after 20 s or
            // as soon as the tray exits.
            while (!Osd(m).Contains("osd_combo_on"))
            {
                Assert.True(DateTime.Now < end && !tray.HasExited, "the tray did not start listening");
                m.WriteLog("OutLog", "PowerBIOSServer_Out", "Arg997^1");
                Thread.Sleep(500);
            }
            return m;
        }

        static void Code(Machine m, params string[] codes)
        {
            // Each code becomes its own Arg001 entry, in the order given.
            foreach (var code in codes) m.WriteLog("OutLog", "PowerBIOSServer_Out", "Arg001^" + code);
        }

        static string[] Osd(Machine m)
        {
            // A snapshot of the OSD image names in the order they were printed, without the "OSD "
            // prefix.
            return m.Output.Where(l => l.StartsWith("OSD ")).Select(l => l.Substring(4)).ToArray();
        }

        static void ShowsOsd(Machine m, string image)
        {
            Machine.Until(() => Osd(m).Contains(image), 10, "OSD " + image);
        }

        static void Registry(Machine m, string name, string value)
        {
            int slash = name.LastIndexOf('\\');
            // Polled, because GetRegistry gives null while Mono rewrites the values file.
            Machine.Until(() => m.GetRegistry(Hotkey + (slash < 0 ? "" : "\\" + name.Substring(0, slash)), name.Substring(slash + 1)) == value, 15, name + "=" + value);
        }

        static void Commands(Machine m, params string[] entries)
        {
            // Waits for at least as many commands as expected, then compares the whole log in
            // order, so an extra, missing or reordered command fails.
            Machine.Until(() => m.Log("PowerBiosServerLog").Count >= entries.Length, 10, "firmware commands");
            Assert.Equal(entries, m.Log("PowerBiosServerLog"));
        }

        [Fact]
        public void DispatchesEachKindOfEntryAndIgnoresUnknownOnes()
        {
            using (var m = Tray("SupportFn_3", "1", "CurrentMode", "quiet", "pwrsaving\\FanSpeed", "2"))
            {
                // Arg997^0 turns the combo OSD off; code 999 and Arg666 are unknown and must
                // change nothing nor log an ArgCase_ or CcCase_ line.
                m.WriteLog("OutLog", "PowerBIOSServer_Out", "Arg997^0");
                Code(m, "999");
                m.WriteLog("OutLog", "PowerBIOSServer_Out", "Arg666^1");
                m.WriteLog("OutLog", "PowerBIOSServer_Out", "Arg21^1");
                Code(m, "89");

                ShowsOsd(m, "bg_powerSaving");
                // SkipWhile drops the osd_combo_on images left from start-up, so exactly these two
                // must follow.
                Assert.Equal(new[] { "osd_combo_off", "bg_powerSaving" }, Osd(m).SkipWhile(o => o == "osd_combo_on"));
                Commands(m, "w_arg121^16777218");
                Registry(m, "CurrentMode", "pwrsaving");
                Registry(m, "Tenkey_Status", "1");
                Assert.DoesNotContain(m.Output, l => l.StartsWith("ArgCase_") || l.StartsWith("CcCase_"));
            }
        }

        [Fact]
        public void ModeKeyCyclesQuietPowerSavingPerformanceEntertainment()
        {
            // With SupportFn_3 set, four presses of 89 from def_quiet go round the whole cycle and
            // end on quiet.
            using (var m = Tray("SupportFn_3", "1", "CurrentMode", "def_quiet", "performance\\FanSpeed", "3",
                "performance\\FanFullSpeed", "100", "performance\\FanStop", "40", "performance\\FanStart", "50"))
            {
                Code(m, "89", "89", "89", "89");
                ShowsOsd(m, "bg_quiet");
                Assert.Equal(new[] { "bg_powerSaving", "bg_peformance", "bg_entetainment", "bg_quiet" }, Osd(m).Where(o => o.StartsWith("bg_")));
                // each mode's own fan setting; performance packs its custom curve one byte a field
                Commands(m, "w_arg121^16777216", "w_arg121^124004402", "w_arg121^16777216", "w_arg121^16777216");
                Registry(m, "CurrentMode", "quiet");
            }
            using (var m = Tray("CurrentMode", "quiet"))
            {
                // The 135 OSD is awaited as a marker that 89 had its turn, which assumes the
                // entries are handled in order.
                Code(m, "89", "135");
                ShowsOsd(m, "osd_battery_off");
                Assert.DoesNotContain("bg_powerSaving", Osd(m)); // no Fn+3 mode key on this model
            }
        }

        [Fact]
        public void FanCodesSetTheStoredSpeedAndTellTheFirmware()
        {
            using (var m = Tray("FanSpeedSupport", "1", "SupportFanAuto2OC", "1", "CurrentMode", "quiet", "quiet\\FanSpeed", "2"))
            {
                Code(m, "96", "97", "143", "112");
                ShowsOsd(m, "osd_fan_speed_auto");
                // Fake copies /bin/sleep under the name FurMark, so a process of that name runs
                // for a minute.
                m.Fake("FurMark");
                Code(m, "96", "106");
                ShowsOsd(m, "osd_fan_speed_MaxQ");
                Assert.Equal(new[] { "osd_fan_speed_max", "osd_fan_speed_auto", "osd_fan_speed_MaxQ" }, Osd(m).Where(o => o.StartsWith("osd_fan")));
                // 97 re-applies speed 2, 112 goes to auto, 96 forces full speed only while FurMark runs
                Commands(m, "w_arg121^16777218", "w_arg121^16777216", "w_arg121^16777217");
                // The last speed is stored both under the mode's key and as the backup.
                Registry(m, "quiet\\FanSpeed", "5");
                Registry(m, "FanSpeed_Backup", "5");
            }
        }

        [Fact]
        public void BacklightKeyStepsThreeLevelsThenTurnsTheKeyboardOff()
        {
            using (var m = Tray("Support3LedKB", "1", "LEDKB\\LEDKB_Status", "1", "LEDKB\\LEDKB_Backlight", "1"))
            {
                // From backlight level 1, three presses end with the backlight and the keyboard
                // both off.
                Code(m, "138", "138", "138");
                Registry(m, "LEDKB\\LEDKB_Backlight", "0");
                Registry(m, "LEDKB\\LEDKB_Status", "0");

                // Starts from the off state that the first three presses left.
                Code(m, "130", "130", "139");
                ShowsOsd(m, "osd_backlight_high");
                // an off keyboard is turned on before it brightens
                Registry(m, "LEDKB\\LEDKB_Status", "1");
                Registry(m, "LEDKB\\LEDKB_Backlight", "2");
                Registry(m, "LEDKB\\left", "0");
            }
            using (var m = Tray("SupportWhiteLedKB", "1", "WhiteLedKb_Status", "1"))
            {
                // a white keyboard shows the level the firmware keeps, once a press
                Code(m, "138", "135");
                ShowsOsd(m, "osd_battery_off");
                // Exactly one backlight OSD, so 138 showed one level and did not step on.
                Assert.Equal(new[] { "osd_backlight_low", "osd_battery_off" }, Osd(m).SkipWhile(o => o == "osd_combo_on"));
            }
        }

        [Fact]
        public void WhiteBacklightCodesShowTheLevel()
        {
            using (var m = Tray("WhiteLedKb_Status", "2", "GarneliaProductName", "W230ST", "LogoLedStatus", "2"))
            {
                // "061" keeps its leading zero as written in the entry.
                Code(m, "061", "116");
                ShowsOsd(m, "osd_backlight_high");
                // the W230ST logo key steps the logo state 2 -> 0 and resends the white level
                Commands(m, "w_arg39^2");
                Registry(m, "LogoLedStatus", "0");
            }
        }

        [Fact]
        public void StressCodesHandTheCheckToNbc()
        {
            using (var m = Tray())
            {
                Code(m, "102");
                Machine.Until(() => m.Log("OutLog").Contains("NBC START"), 20, "nbc START");
                Code(m, "103");
                Machine.Until(() => m.Log("OutLog").Contains("NBC STOP"), 20, "nbc STOP");
                // The stop command follows a w_arg121 command that is sent between start and stop.
                Commands(m, "w_arg255^nbc1.exe^1", "w_arg121^385875968", "w_arg255^nbc1.exe^0");
            }
        }

        [Fact]
        public void CpuAndGpuStressTriggersExcludeEachOther()
        {
            using (var m = Tray())
            {
                Code(m, "111");
                Machine.Until(() => m.Log("OutLog").Count(e => e == "NBC START") == 1, 20, "CPU trigger");
                // 109 and 110 come while the CPU trigger runs; 80 then releases the CPU trigger.
                Code(m, "109", "110", "80");
                Machine.Until(() => m.Log("OutLog").Contains("NBC STOP"), 20, "CPU release");
                // Sent after the release, so this GPU code is expected to start a second check.
                Code(m, "109");
                Machine.Until(() => m.Log("OutLog").Count(e => e == "NBC START") == 2, 20, "GPU trigger");
                var log = m.Log("OutLog");
                // the GPU codes did nothing while the CPU trigger ran
                Assert.Equal(1, log.Count(e => e == "NBC STOP"));
                Assert.Contains("Release CPU NBC", log);
                Assert.DoesNotContain("Release GPU NBC", log);
            }
        }

        [Fact]
        public void HelperProgramCodes()
        {
            using (var m = Tray())
            {
                // GameFeet must end on one of these codes, and OnKbColor stays unset the first
                // time.
                var gameFeet = m.Fake("GameFeet");
                Code(m, "131", "108", "113");
                Machine.Until(() => gameFeet.HasExited, 10, "GameFeet ended");
                Commands(m, "w_arg255^rescan.exe", "w_arg255^runwork.exe^1");
                Assert.Contains("rescan device", m.Log("OutLog"));
                Assert.Null(m.GetRegistry(Hotkey, "OnKbColor"));

                // Sent again once GameFeet has exited, this press is expected to write
                // OnKbColor=1.
                Code(m, "131");
                Registry(m, "OnKbColor", "1");
            }
        }

        [Fact]
        public void LidCloseFollowsTheActivePlansActionForThePowerSource()
        {
            using (var m = Tray())
            {
                // Puts a script named shutdown.exe on the tray's PATH that records the arguments
                // of each call.
                m.FakeCommand("shutdown.exe");
                // On battery, with lid action 0 for DC, the tray reads the action and must not
                // shut down.
                m.SetState("win32.txt", "AcOnLine=0\nLidActionAC." + Balanced + "=3\nLidActionDC." + Balanced + "=0\n");
                Code(m, "192");
                Machine.Until(() => m.State("win32.log").Contains("LidActionDC"), 10, "lid action read");
                // On mains, lid action 3 for AC must lead to an immediate shutdown.
                m.SetState("win32.txt", "AcOnLine=1\nLidActionAC." + Balanced + "=3\n");
                Code(m, "192");
                Machine.Until(() => m.State("shutdown.exe.args") != "", 10, "shutdown");
                // The script echoes its arguments followed by a newline, once per call.
                Assert.Equal("-s -t 0\n", m.State("shutdown.exe.args"));
            }
        }

        [Fact]
        public void BatteryCodes()
        {
            using (var m = Tray("PCbeep", "0", "PC_Beep_Source", "0", "BatteryCharge", "1"))
            {
                // 135 and 186 are expected to set ECBatteryLow to 1 and BatteryCharge to 0.
                Code(m, "135", "186");
                ShowsOsd(m, "osd_battery_off");
                Registry(m, "ECBatteryLow", "1");
                Registry(m, "BatteryCharge", "0");
                Code(m, "119", "187");
                Registry(m, "ECBatteryLow", "0");
                // written with 187's change, after 119's: a 0/1 state, not the code
                Assert.Equal("0", m.GetRegistry(Hotkey, "BatteryCharge"));
                Assert.DoesNotContain(m.Output, l => l.StartsWith("ArgCase_"));
            }
        }

        [Fact]
        public void AlarmPatternBeepsUntilStopped()
        {
            using (var m = Tray())
            {
                Code(m, "610");
                Machine.Until(() => m.State("win32.log").Contains("Beep 1000 1000"), 10, "a beep");
                // The count is taken half a second after the stop codes and must not have grown
                // 3.5 s later, so the pattern stopped.
                Code(m, "354", "99");
                Thread.Sleep(500);
                int beeps = m.State("win32.log").Split('\n').Count(l => l.StartsWith("Beep"));
                Thread.Sleep(3500);
                Assert.Equal(beeps, m.State("win32.log").Split('\n').Count(l => l.StartsWith("Beep")));

                // after a stop a new pattern starts, with its own timing
                Code(m, "1122");
                Machine.Until(() => m.State("win32.log").Contains("Beep 1000 500"), 10, "the next pattern");
            }
            using (var m = Tray())
            {
                Code(m, "2146"); // type 8, with no pattern of its own, as the first alarm
                Machine.Until(() => m.State("win32.log").Contains("Beep 1000 1000"), 10, "a beep");
                Assert.DoesNotContain(m.Output, l => l.StartsWith("ArgCase_"));
            }
        }

        [Fact]
        public void StateAndOsdCodes()
        {
            using (var m = Tray("SupportTPLEDframe", "1", "AirplaneMode_Status", "0", "WMI_6_CCD", "1"))
            {
                // The expected OSDs come in the order of the codes.
                Code(m, "156", "246", "244", "252", "125", "125", "201", "235");
                ShowsOsd(m, "osd_3g_on");
                Assert.Equal(new[] { "osd_wireless_on", "osd_camera_off", "osd_airplane_on", "osd_touchpad_off", "osd_tp_led_on", "osd_caps_off", "osd_3g_on" },
                    Osd(m).Where(o => o != "osd_combo_on"));
                Registry(m, "AirplaneMode_Status", "1");
                Registry(m, "CCD_Status", "0");
                Registry(m, "TouchPad_Status", "0");
                Registry(m, "TouchPad_LEDframe_Status", "1");
            }
        }

        [Fact]
        public void ControlCenterEntriesSetTheirState()
        {
            using (var m = Tray())
            {
                // Arg21^x is written last and has a bad value; the CcCase_ line it logs is awaited
                // before the registry checks.
                foreach (var entry in new[] { "Arg21^1", "Arg30^1", "Arg34^1", "Arg42^0", "Arg79^1", "Arg88^1", "Arg21^x" })
                    m.WriteLog("OutLog", "PowerBIOSServer_Out", entry);
                Machine.Until(() => m.Output.Any(l => l.StartsWith("CcCase_")), 10, "the bad value logged");
                Registry(m, "Tenkey_Status", "1");
                Registry(m, "Silent_Status", "1");
                Registry(m, "CCD_Status", "1");
                Registry(m, "TouchPad_Status", "0");
                Registry(m, "EnergyStart_Status", "1");
                Registry(m, "Docking_Status", "1");
            }
        }
    }
}
