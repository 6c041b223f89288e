// Stand-in for the Intel XTU SDK (a device vendor's SDK that no registry serves): only what CPU_DRAM_OC calls.
// The processor it pretends to be: the tuning controls below (id, default, minimum, maximum, step, reboot) and
// the monitors (id, maximum) are its data. Active control values, monitor readings and the brand string are
// read from xtu.txt in the folder $STUB_STATE (default: current folder), lines "control.<id>=<value>",
// "monitor.<id>=<value>" and "brand=<text>"; Tune writes the value it is given back there. As on the processor
// the code expects, control 88 (override mode) is listed only while the stored control 2 (override voltage) is not 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Intel.Overclocking.SDK.Tuning
{
    public interface ITuningLibrary
    {
        bool Tune(uint id, decimal value, out bool requiresReboot);
        List<ClientTuningControl> GetControls();
        string GetProcessorBrandString();
    }

    public class ClientTuningControl
    {
        public uint Id { get; set; }
        public decimal ActiveValue { get; set; }
        public decimal DefaultValue { get; set; }
        public List<decimal> SupportedValues { get; set; }
        public bool RequiresReboot { get; set; }

        public decimal GetMinPossibleValue() { return SupportedValues.Min(); }
        public decimal GetMaxPossibleValue() { return SupportedValues.Max(); }
    }

    public class TuningLibrary : ITuningLibrary
    {
        public static ITuningLibrary Instance { get; } = new TuningLibrary();

        // id, default, minimum, maximum, step, requires reboot
        static readonly object[][] Controls =
        {
            new object[] { 0u, 24m, 8m, 24m, 1m, false },        // maximum non-turbo ratio
            new object[] { 1u, 100m, 100m, 100m, 1m, false },    // reference clock, MHz
            new object[] { 2u, 0m, 0m, 1.52m, 0.005m, false },   // core voltage override, V
            new object[] { 7u, 16m, 10m, 31m, 1m, true },        // tCL
            new object[] { 8u, 18m, 10m, 31m, 1m, true },        // tRCD
            new object[] { 10u, 36m, 20m, 63m, 1m, true },       // tRAS
            new object[] { 19u, 20m, 8m, 31m, 1m, true },        // memory ratio
            new object[] { 21u, 312m, 100m, 999m, 1m, true },    // tRFC
            new object[] { 22u, 6m, 4m, 15m, 1m, true },         // tRRD
            new object[] { 23u, 6m, 4m, 15m, 1m, true },         // tWTR
            new object[] { 25u, 8m, 4m, 15m, 1m, true },         // tRTP
            new object[] { 29u, 45m, 8m, 60m, 1m, false },       // 1-core ratio
            new object[] { 30u, 45m, 8m, 60m, 1m, false },       // 2-core ratio
            new object[] { 31u, 43m, 8m, 60m, 1m, false },       // 3-core ratio
            new object[] { 32u, 43m, 8m, 60m, 1m, false },       // 4-core ratio
            new object[] { 34u, 0m, -500m, 500m, 1m, false },    // core voltage offset, mV
            new object[] { 40u, 26m, 16m, 63m, 1m, true },       // tFAW
            new object[] { 47u, 90m, 5m, 200m, 0.125m, false },  // power limit 2, W
            new object[] { 48u, 45m, 5m, 200m, 0.125m, false },  // power limit 1, W
            new object[] { 49u, 1m, 0m, 1m, 1m, false },         // power limit 2 enabled
            new object[] { 64u, 0m, 0m, 3m, 1m, true },          // memory profile: default, custom, XMP1, XMP2
            new object[] { 66u, 28m, 1m, 128m, 1m, false },      // power limit 1 time window, s
            new object[] { 73u, 1.00m, 1.00m, 1.33m, 0.33m, true }, // memory reference clock, 100 MHz
            new object[] { 76u, 40m, 8m, 50m, 1m, false },       // ring ratio
            new object[] { 88u, 0m, 0m, 1m, 1m, false },         // core voltage override mode
            new object[] { 102u, 140m, 0m, 255.75m, 0.25m, false }, // VR current limit, A
        };

        public List<ClientTuningControl> GetControls()
        {
            var state = State.Read();
            string voltage;
            bool overrideOn = state.TryGetValue("control.2", out voltage) && decimal.Parse(voltage, CultureInfo.InvariantCulture) != 0;
            return Controls.Where(c => (uint)c[0] != 88 || overrideOn).Select(c =>
            {
                uint id = (uint)c[0];
                decimal min = (decimal)c[2], max = (decimal)c[3], step = (decimal)c[4];
                var values = new List<decimal>();
                for (decimal v = min; v <= max; v += step)
                    values.Add(v);
                string active;
                return new ClientTuningControl
                {
                    Id = id,
                    DefaultValue = (decimal)c[1],
                    ActiveValue = state.TryGetValue("control." + id, out active) ? decimal.Parse(active, CultureInfo.InvariantCulture) : (decimal)c[1],
                    SupportedValues = values,
                    RequiresReboot = (bool)c[5],
                };
            }).ToList();
        }

        public bool Tune(uint id, decimal value, out bool requiresReboot)
        {
            var control = GetControls().Find(c => c.Id == id);
            requiresReboot = control != null && control.RequiresReboot;
            if (control == null)
                return false;
            State.Write("control." + id, value.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public string GetProcessorBrandString()
        {
            string brand;
            return State.Read().TryGetValue("brand", out brand) ? brand : "Intel(R) Core(TM) processor";
        }
    }

    static class State
    {
        static string Path
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("STUB_STATE");
                return System.IO.Path.Combine(string.IsNullOrEmpty(dir) ? "." : dir, "xtu.txt");
            }
        }

        public static Dictionary<string, string> Read()
        {
            var state = new Dictionary<string, string>();
            if (File.Exists(Path))
                foreach (string line in File.ReadAllLines(Path))
                    if (line.Contains('='))
                        state[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            return state;
        }

        public static void Write(string key, string value)
        {
            var state = Read();
            state[key] = value;
            File.WriteAllLines(Path, state.Select(p => p.Key + "=" + p.Value));
        }
    }
}

namespace Intel.Overclocking.SDK.Monitoring
{
    public class ClientMonitor
    {
        public uint Id { get; set; }
        public decimal Maximum { get; set; }
    }

    public class MonitoringLibrary
    {
        public static MonitoringLibrary Instance { get; } = new MonitoringLibrary();

        // CPU clock (GHz), memory clock (MHz), package temperature (°C), core voltage (V)
        static readonly Dictionary<uint, decimal> Maximums = new Dictionary<uint, decimal>
        {
            { 5, 6m }, { 17, 3200m }, { 0xA1000001, 100m }, { 0xA5000004, 2m },
        };

        public List<ClientMonitor> GetMonitors()
        {
            return Maximums.Select(m => new ClientMonitor { Id = m.Key, Maximum = m.Value }).ToList();
        }

        /// <summary>The monitor's current reading; 0 until the state file gives one.</summary>
        public decimal GetValue(uint id)
        {
            string value;
            return Tuning.State.Read().TryGetValue("monitor." + id, out value) ? decimal.Parse(value, CultureInfo.InvariantCulture) : 0m;
        }
    }
}
