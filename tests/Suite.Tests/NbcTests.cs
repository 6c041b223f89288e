/*
 * Runs nbc with START or STOP against a model id stored under the hotkey registry key. Each test
 * checks three results: the OutLog lines, the writes recorded in PowerBiosServerLog, and the
 * key=value lines of the GPU state file. The model id selects the behaviour. One kind sets locks
 * and the fan once at start, another loops and reacts as stress processes start and end, and a
 * third loops and repeats a report. Looping models are started without waiting and polled with
 * Machine.Until, while one-shot runs use Run and must exit 0.
 */
using System.Linq;
using Xunit;

namespace Suite.Tests
{
    /// <summary>nbc as HkeyTray starts it: "nbc.exe START" / "nbc.exe STOP" with the model in hotkey\pci_id.</summary>
    public class NbcTests
    {
        /// <summary>
        /// This key holds pci_id along with the overclock and fan settings that the tests seed.
        /// </summary>
        const string Hotkey = @"Software\hotkey";

        [Fact]
        public void StartUnderStressLocksBothGpusRemovesOffsetAndRunsFanFull()
        {
            using (var m = new Machine())
            {
                m.SetRegistry(Hotkey, "pci_id", "29954"); // solution 3
                // Two GPUs are reported, so lock lines are expected for indices 0 and 1.
                m.SetState("NVGPU_DLL.txt", "gpus=2\n");
                m.Fake("FurMark");
                m.Fake("PRIME95");

                Assert.Equal(0, m.Run("nbc.exe", "START"));

                Assert.Equal(new[] { "NBC START" }, m.Log("OutLog"));
                // benchmark bits FurMark|PRIME95 under tag 0x17, then full fan
                Assert.Equal(new[] { "w_arg121^385875971", "w_arg121^16777217" }, m.Log("PowerBiosServerLog"));
                // Each line is checked with Contains, so this test fixes neither the order of
                // these lines nor whether other lines appear.
                var state = m.State("NVGPU_DLL.txt");
                foreach (var line in new[] { "core_offset0=0", "lock0=1650", "lock_mem0=400", "lock1=1650", "lock_mem1=400" })
                    Assert.Contains(line, state);
            }
        }

        [Fact]
        public void StartWithoutStressKeepsOffsetAndUnlocks()
        {
            using (var m = new Machine())
            {
                m.SetRegistry(Hotkey, "pci_id", "25680"); // solution 1
                m.SetRegistry(Hotkey, "GPUOC_Status", "1");
                m.SetRegistry(Hotkey, "GPUOC_Freq", "150");
                m.Fake("FurMark"); // FurMark alone is no stress pair

                Assert.Equal(0, m.Run("nbc.exe", "START"));

                // There is one write and no full-fan write after it, because only one process of
                // the stress pair is running.
                Assert.Equal(new[] { "w_arg121^385875969" }, m.Log("PowerBiosServerLog"));
                // This is an exact match. With overclock on, the stored offset 150 is written
                // first, then GPU 0 is unlocked. Only index 0 appears, since no GPU count was
                // seeded.
                Assert.Equal("core_offset0=150\nlock0=0\nlock_mem0=0\n", m.State("NVGPU_DLL.txt"));
            }
        }

        [Fact]
        public void Solution2ReevaluatesEveryTickUntilTheStressPairStops()
        {
            using (var m = new Machine())
            {
                m.SetRegistry(Hotkey, "pci_id", "34058");
                var furmark = m.Fake("FurMark");
                m.Fake("AIDA64");
                // Start returns while nbc keeps running, so the test can change the processes
                // under it.
                var nbc = m.Start("nbc.exe", "START");

                Machine.Until(() => m.Log("PowerBiosServerLog").Contains("w_arg104^52438"), 10, "fan duty");
                // With both stress processes running, this model locks GPU 0 at 1050 rather than
                // the 1650 of the one-shot model.
                Assert.Contains("lock0=1050", m.State("NVGPU_DLL.txt"));

                // Ending one process of the pair is enough to fall back. The fan-auto write
                // follows, the lock returns to 0 and nbc stays up.
                m.Kill(furmark);
                Machine.Until(() => m.Log("PowerBiosServerLog").Contains("w_arg105^15"), 10, "fan auto");
                Assert.Contains("lock0=0", m.State("NVGPU_DLL.txt"));
                Assert.False(nbc.HasExited);
                // the lock and duty went out once while the pair ran
                Assert.Equal(1, m.Log("PowerBiosServerLog").Count(e => e == "w_arg104^52438"));
            }
            using (var m = new Machine())
            {
                m.SetRegistry(Hotkey, "pci_id", "34058");
                var benchmark = m.Fake("3dmark06"); // the duty alone, with no lock
                m.Start("nbc.exe", "START");

                // A single benchmark still brings the duty write, and ending it brings fan auto.
                // So the duty rule does not depend on the stress pair.
                Machine.Until(() => m.Log("PowerBiosServerLog").Contains("w_arg104^52438"), 10, "fan duty");
                m.Kill(benchmark);
                Machine.Until(() => m.Log("PowerBiosServerLog").Contains("w_arg105^15"), 10, "fan auto");
            }
        }

        [Fact]
        public void Solution4ReportsBenchmarksEveryFiveSeconds()
        {
            using (var m = new Machine())
            {
                m.SetRegistry(Hotkey, "pci_id", "1877");
                m.Fake("3dmark");
                var nbc = m.Start("nbc.exe", "START");

                // At least two identical report writes must appear within the limit, which shows
                // the report repeats rather than going out once.
                Machine.Until(() => m.Log("PowerBiosServerLog").Count(e => e == "w_arg121^419430402") >= 2, 15, "two reports");
                Assert.False(nbc.HasExited);
                // This model writes no GPU lines at all.
                Assert.Equal("", m.State("NVGPU_DLL.txt"));
            }
        }

        [Fact]
        public void StopUndoesLocksAndRestoresFanAndOffset()
        {
            using (var m = new Machine())
            {
                m.SetRegistry(Hotkey, "pci_id", "29954");
                m.SetRegistry(Hotkey, "GPUOC_Status", "1");
                m.SetRegistry(Hotkey, "GPUOC_Freq", "100");
                m.SetRegistry(Hotkey, "FanSpeed", "3");
                m.SetRegistry(Hotkey, "FanFullSpeed", "100");
                m.SetRegistry(Hotkey, "FanStop", "40");
                m.SetRegistry(Hotkey, "FanStart", "60");
                // These locks are already in the file when STOP runs, so the test can check they
                // are undone.
                m.SetState("NVGPU_DLL.txt", "lock0=1650\nlock_mem0=400\n");

                Assert.Equal(0, m.Run("nbc.exe", "STOP"));

                Assert.Equal(new[] { "NBC STOP" }, m.Log("OutLog"));
                // There are two writes in this order, and the last is the same fan-auto write the
                // looping model sends when stress ends.
                Assert.Equal(new[] { "w_arg121^124004412", "w_arg105^15" }, m.Log("PowerBiosServerLog"));
                // The lock lines are rewritten in place to 0 and the stored offset of 100 is
                // appended after them. Keys already in the file keep their position.
                Assert.Equal("lock0=0\nlock_mem0=0\ncore_offset0=100\n", m.State("NVGPU_DLL.txt"));
            }
        }

        [Fact]
        public void InitFailureSkipsGpuCallsButFanAndLogsStillGoOut()
        {
            using (var m = new Machine())
            {
                m.SetRegistry(Hotkey, "pci_id", "29954");
                // A nonzero init result makes GPU setup fail with that code.
                m.SetState("NVGPU_DLL.txt", "init=7\n");
                m.Fake("FurMark");
                m.Fake("AIDA64");

                Assert.Equal(0, m.Run("nbc.exe", "START"));

                // The failure and its code are logged before NBC START, and the run still exits 0.
                Assert.Equal(new[] { "nbc_InitGPUAPI_Faill=7", "NBC START" }, m.Log("OutLog"));
                // Both BIOS writes still go out, and the full-fan write is the same as in the
                // first test.
                Assert.Equal(new[] { "w_arg121^385875973", "w_arg121^16777217" }, m.Log("PowerBiosServerLog"));
                // Only the seeded line remains, so no lock or offset was written after the failed
                // init.
                Assert.Equal("init=7\n", m.State("NVGPU_DLL.txt"));
            }
        }
    }
}
