namespace WELRORA.SigmaInterfaces
{
	/// <summary>
	/// Implemented by any object that refers to a TesterSetting by its number.
	/// </summary>
	public interface IContainTesterSettingNr
	{
		/// <summary> The unique id of the TesterSetting. </summary>
		int TesterSettingNr { get; set; }
	}
}
