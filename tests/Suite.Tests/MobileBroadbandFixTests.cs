/*
 * Drives the modem repair program through one start-up pass per case and checks what it logs and
 * how it rewrites the device list. Every case goes through Pass, which seeds the OS version and
 * the device lines, runs the program, requires exit code 0 and hands the machine back for the test
 * to dispose. The assertions read two results: the OutLog lines and the device list after the run,
 * where a repaired entry changes only its state word to started.
 */
using Xunit;

namespace Suite.Tests
{
    /// <summary>MobileBroadbandFix's start-up pass, on a device list written to the setupapi stand-in.</summary>
    public class MobileBroadbandFixTests
    {
        /// <summary>
        /// Each template is one device line: a class identifier, a state word filled in through
        /// {0}, then the hardware ids. The trailing newline lets templates be joined into a list of
        /// several devices.
        /// </summary>
        const string Modem = "4d36e972-e325-11ce-bfc1-08002be10318 {0} USB\\VID_12D1&PID_1573&REV_0102;USB\\VID_12D1&PID_1573\n";
        /// <summary>
        /// Its class identifier differs from the modem's, so this device is repaired but never
        /// counts as a modem for the 3G status.
        /// </summary>
        const string Gps = "5175d334-c371-4806-b3ba-71fd53c9258d {0} USB\\VID_1546&PID_01A7\n";
        const string Bluetooth = "e0cbf06c-cd8b-4647-bb8a-263b43f0f974 {0} USB\\VID_8087&PID_07DC\n";

        /// <summary>
        /// The version picks whether Bluetooth is touched: 10.x enables it and 6.3.x leaves it
        /// alone. A nonzero exit fails the test before any log or state check.
        /// </summary>
        static Machine Pass(string version, string devices)
        {
            var m = new Machine();
            m.SetState("System.Management.txt", "Win32_OperatingSystem.Version=" + version + "\n");
            m.SetState("setupapi.txt", devices);
            Assert.Equal(0, m.Run("MobileBroadbandFix.exe", ""));
            return m;
        }

        [Fact]
        public void DisabledModemIsDisabledThenEnabled()
        {
            using (var m = Pass("10.0.19045", string.Format(Modem, "disabled")))
            {
                // A disabled modem reports status 1 and is turned off, then on, in that order.
                Assert.Equal(new[] { "MobileBroadbandFix-3G:1", "MobileBroadbandFix-3G:Disable", "MobileBroadbandFix-3G:Enable" }, m.Log("OutLog"));
                Assert.Equal(string.Format(Modem, "started"), m.State("setupapi.txt"));
            }
            // a modem of the second vendor, and one behind a stale entry of a modem no longer attached
            const string Sierra = "4d36e972-e325-11ce-bfc1-08002be10318 {0} USB\\VID_1199&PID_9071\n";
            using (var m = Pass("10.0.19045", string.Format(Sierra, "disabled")))
            {
                Assert.Equal(new[] { "MobileBroadbandFix-3G:1", "MobileBroadbandFix-3G:Disable", "MobileBroadbandFix-3G:Enable" }, m.Log("OutLog"));
                Assert.Equal(string.Format(Sierra, "started"), m.State("setupapi.txt"));
            }
            // The absent entry comes first and stays as written. The disabled entry after it still
            // ends as started, so the scan does not stop at the first modem line.
            using (var m = Pass("10.0.19045", string.Format(Modem, "absent") + string.Format(Modem, "disabled")))
            {
                Assert.Equal(string.Format(Modem, "absent") + string.Format(Modem, "started"), m.State("setupapi.txt"));
            }
        }

        [Fact]
        public void RunningOrAbsentModemIsOnlyLogged()
        {
            using (var m = Pass("10.0.19045", string.Format(Modem, "started")))
            {
                // A running modem reports 3 and gets no Disable or Enable.
                Assert.Equal(new[] { "MobileBroadbandFix-3G:3" }, m.Log("OutLog"));
            }
            using (var m = Pass("10.0.19045", ""))
            {
                // With no device lines at all, the status is 99.
                Assert.Equal(new[] { "MobileBroadbandFix-3G:99" }, m.Log("OutLog"));
            }
        }

        [Theory]
        [InlineData("problem", 4)]
        [InlineData("private", 4)]
        [InlineData("stopped", 2)]
        public void ScanReportsTheModemStatus(string state, int status)
        {
            // Problem and private both map to 4, and stopped maps to 2. In every case the line
            // still ends as started, so these states are repaired and not only reported.
            using (var m = Pass("10.0.19045", string.Format(Modem, state)))
            {
                // Only the first log line is checked, so what follows the status is left open
                // here.
                Assert.Equal("MobileBroadbandFix-3G:" + status, m.Log("OutLog")[0]);
                Assert.Equal(string.Format(Modem, "started"), m.State("setupapi.txt"));
            }
        }

        [Fact]
        public void StoppedGpsIsReset()
        {
            using (var m = Pass("10.0.19045", string.Format(Gps, "stopped")))
            {
                Assert.Equal(string.Format(Gps, "started"), m.State("setupapi.txt"));
                // The repaired device leaves the 3G status at 99, the same as for an empty list.
                Assert.Equal(new[] { "MobileBroadbandFix-3G:99" }, m.Log("OutLog"));
            }
        }

        [Fact]
        public void BluetoothIsTurnedOnOnVersion10Only()
        {
            using (var m = Pass("10.0.19045", string.Format(Bluetooth, "disabled")))
            {
                // The Bluetooth enable is logged before the 3G status. The 99 shows that a
                // Bluetooth line never counts as a modem.
                Assert.Equal(new[] { "MobileBroadbandFix-BT:Enable", "MobileBroadbandFix-3G:99" }, m.Log("OutLog"));
                Assert.Equal(string.Format(Bluetooth, "started"), m.State("setupapi.txt"));
            }
            using (var m = Pass("6.3.9600", string.Format(Bluetooth, "disabled")))
            {
                Assert.Equal(new[] { "MobileBroadbandFix-3G:99" }, m.Log("OutLog"));
                // On 6.3 the disabled line is kept unchanged and nothing is logged for Bluetooth.
                Assert.Equal(string.Format(Bluetooth, "disabled"), m.State("setupapi.txt"));
            }
        }

        [Fact]
        public void RunningBluetoothIsLeftAlone()
        {
            using (var m = Pass("10.0.19045", string.Format(Bluetooth, "started")))
            {
                // A started Bluetooth device needs no action, so only the 3G status appears.
                Assert.Equal(new[] { "MobileBroadbandFix-3G:99" }, m.Log("OutLog"));
            }
        }
    }
}
