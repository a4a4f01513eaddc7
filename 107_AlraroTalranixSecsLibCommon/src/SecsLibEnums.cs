/*
 * Declares enums for message identifiers, GEM control states and the communication role; the later
 * members of the first two enums are aliases reusing earlier values.
 */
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
		/// <summary>
		/// Aliases add no new values; for example S02 equals ControlStateModel, whose value is 2,
		/// so both names compare equal.
		/// </summary>
		CommunicationIdentifier = SecsCommunication,
		COMMUNICATIONSTATE = CommStateModel,
		S02 = ControlStateModel,
		S06 = EventStateModel,
		AlarmReportSendMessage = AlarmStateModel,
		EquipmentProcessProgram = ProcessRecipeManagement,
		DataCollectionIdentifier = TraceManagement,
		LimitMonitoring = LimitsMonitoring,
		TerminalServiceIdentifier = TerminalServices,
		CommunicationProcessing = ProcessingManagement,
		F = CarrierManagement,
		S14 = ObjectService,
	};

	public enum GemControlState
	{
    Unknown,
    EqOffline,
		AttemptOnline,
		HostOffline,
		OnlineLocal,
		OnlineRemote,
		/// <summary>
		/// Either online state (OnlineLocal or OnlineRemote), e.g. where a remote command is allowed.
		/// </summary>
		Online,
		/// <summary>
		/// Online keeps its own value 6; these three names alias EqOffline (1), OnlineLocal (4) and
		/// OnlineRemote (5).
		/// </summary>
		EquipmentOffline = EqOffline,
		LOCAL = OnlineLocal,
		REMOTE = OnlineRemote,
	};

  public enum CommunicationRole
  {
    Host,
    Equipment
  }
}
