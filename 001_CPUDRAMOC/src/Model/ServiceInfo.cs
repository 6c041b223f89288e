using System.Collections.Generic;
using Intel.Overclocking.SDK.Tuning;

namespace CPU_DRAM_OC.Model
{
	/// <summary>
	/// What the XTU service reports about the machine; item 0 is the processor's brand string.
	/// </summary>
	class ServiceInfo
	{
		public List<ServiceInfoData> GetServiceInfoList()
		{
			return new List<ServiceInfoData> { new ServiceInfoData { Data = TuningLibrary.Instance.GetProcessorBrandString() } };
		}
	}

	public class ServiceInfoData
	{
		public string Data { get; set; }
	}
}
