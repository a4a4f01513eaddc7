namespace Alraro.Talranix.SecsLib.Common
{
	public enum MessageIdentifier
	{
		SecsCommunication,
		CommStateModel,
		ControlStateModel,
		GemController,
		Broadcast,
		CustomMessage,
		EventStateModel,
		AlarmStateModel,
		ProcessRecipeManagement,
		TraceManagement,
		LimitsMonitoring,
		TerminalServices,
		ProcessingManagement,
		CarrierManagement,
		ObjectService,
	};

	/// <summary>
	/// Unknown is declared first, so it has the value 0 and is the default of an unset field.
	/// </summary>
	public enum GemControlState
	{
    Unknown,
    EqOffline,
		AttemptOnline,
		HostOffline,
		OnlineLocal,
		OnlineRemote,
	};

  public enum CommunicationRole
  {
    Host,
    Equipment
  }
}
