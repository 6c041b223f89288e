namespace CPU_DRAM_OC.Model
{
	/// <summary>
	/// The XTU tuning profiles. MainWindow only keeps a field of this type.
	/// </summary>
	class ProfileInfo
	{
	}
}
