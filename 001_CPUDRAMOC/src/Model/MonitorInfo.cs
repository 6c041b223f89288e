using System.Collections.Generic;
using Intel.Overclocking.SDK.Monitoring;

namespace CPU_DRAM_OC.Model
{
	/// <summary>
	/// The processor's monitors (clocks, temperature, voltage) and their current readings.
	/// </summary>
	class MonitorInfo
	{
		public List<ClientMonitor> GetAvailableMonitors()
		{
			return MonitoringLibrary.Instance.GetMonitors();
		}

		public decimal GetMonitorValue(uint id)
		{
			return MonitoringLibrary.Instance.GetValue(id);
		}
	}
}
