using System.Collections.Generic;
using Intel.Overclocking.SDK.Tuning;

namespace CPU_DRAM_OC.Model
{
	/// <summary>
	/// The tuning controls that the processor offers, with their active and default values.
	/// </summary>
	class TuningInfo
	{
		public List<ClientTuningControl> GetAvailableControls()
		{
			return TuningLibrary.Instance.GetControls();
		}
	}
}
