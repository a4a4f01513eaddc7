namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// Alarm category (SEMI E5 ALCD bits 1-7); bit 8 (0x80) of ALCD marks a set alarm.
	/// </summary>
	public enum AlarmType : byte
	{
		NotUsed = 0,
		PersonalSafety = 1,
		EquipmentSafety = 2,
		ParameterControlWarning = 3,
		ParameterControlError = 4,
		IrrecoverableError = 5,
		EquipmentStatusWarning = 6,
		AttentionFlags = 7,
		DataIntegrity = 8,
	}
}
