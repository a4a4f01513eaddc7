namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    /// <summary>
    /// Represents the list of well known GEM collection
    /// events.
    /// </summary>
    public enum GemCollectionEvent : uint
    {
        /// <summary>
        /// Gem spec 5.3, collection event named EquipmentOffline
        /// </summary>
        EquipmentOffline = 0,
        /// <summary>
        /// Gem spec v5.3, collection event named ControlStateLocal
        /// </summary>
        ControlStateLocal,
        /// <summary>
        /// Gem spec 5.3, collection event named ControlStateRemote
        /// </summary>
        ControlStateRemote,
        /// <summary>
        /// Gem spec 5.3, collection event named OperatorCommandIssued
        /// </summary>
        OperatorCommandIssued,
        /// <summary>
        /// Gem spec 5.3, collection event named ProcessingStarted
        /// </summary>
        ProcessingStarted,
        /// <summary>
        /// Gem spec 5.3, collection event named ProcessingCompleted
        /// </summary>
        ProcessingCompleted,
        /// <summary>
        /// Gem spec 5.3, collection event named ProcessingStopped
        /// </summary>
        ProcessingStopped,
        /// <summary>
        /// Gem spec 5.3, collection event named ProcessingStateChange
        /// </summary>
        ProcessingStateChange,
        /// <summary>
        /// Gem spec 5.3, collection event named AlarmDetected
        /// </summary>
        AlarmDetected,
        /// <summary>
        /// Gem spec 5.3, collection event named AlarmCleared
        /// </summary>
        AlarmCleared,
        /// <summary>
        /// Gem spec 5.3, collection event named OperatorEquipmentConstantChange
        /// </summary>
        OperatorEquipmentConstantChange,
        /// <summary>
        /// Gem spec 5.3, collection event named LimitZoneTransition
        /// </summary>
        LimitZoneTransition,
        /// <summary>
        /// Gem spec 5.3, collection event named ProcessProgramChange
        /// </summary>
        ProcessProgramChange,
        /// <summary>
        /// Gem spec 5.3, collection event named ProcessRecipeSelected
        /// </summary>
        ProcessRecipeSelected,
        /// <summary>
        /// Gem spec 5.3, collection event named MaterialReceived
        /// </summary>
        MaterialReceived,
        /// <summary>
        /// Gem spec 5.3, collection event named MaterialRemoved
        /// </summary>
        MaterialRemoved,
        /// <summary>
        /// Gem spec 5.3, collection event named SpoolingActivated
        /// </summary>
        SpoolingActivated,
        /// <summary>
        /// Gem spec 5.3, collection event named SpoolingDeactivated
        /// </summary>
        SpoolingDeactivated,
        /// <summary>
        /// Gem spec 5.3, collection event named SpoolTransmitFailure
        /// </summary>
        SpoolTransmitFailure,
        /// <summary>
        /// Gem spec 5.3, collection event named MessageRecognition
        /// </summary>
        MessageRecognition,
        /// <summary>
        /// Collection event named ConnectionChange (communication state changed); the last
        /// standard event
        /// </summary>
        ConnectionChange,
        /// <summary>
        /// Gem spec 5.3, collection event named CustomEvent
        /// </summary>
        CustomEvent
    };

    /// <summary>
    /// Represents the list of well known GEM status variables
    /// </summary>
    public enum GemStatusVariable : int
    {
        /// <summary>
        /// Gem spec 5.3, status variable named ControlState
        /// </summary>
        ControlState = 0,
        /// <summary>
        /// Gem spec 5.3, status variable named AlarmsEnabled
        /// </summary>
        AlarmsEnabled,
        /// <summary>
        /// Gem spec 5.3, status variable named AlarmsSet
        /// </summary>
        AlarmsSet,
        /// <summary>
        /// Gem spec 5.3, status variable named Clock
        /// </summary>
        Clock,
        /// <summary>
        /// Gem spec 5.3, status variable named EventsEnabled
        /// </summary>
        EventsEnabled,
        /// <summary>
        /// Gem spec 5.3, status variable named PreviousControlState
        /// </summary>
        PreviousControlState,
        /// <summary>
        /// Gem spec 5.3, status variable named LastEventID
        /// </summary>
        LastEventID,
        /// <summary>
        /// Gem spec 5.3, status variable named SpoolCountActual
        /// </summary>
        SpoolCountActual,
        /// <summary>
        /// Gem spec 5.3, status variable named SpoolCountTotal
        /// </summary>
        SpoolCountTotal,
        /// <summary>
        /// Gem spec 5.3, status variable named SpoolStartTime
        /// </summary>
        SpoolStartTime,
        /// <summary>
        /// Gem spec 5.3, status variable named SpoolFullTime
        /// </summary>
        SpoolFullTime,
        /// <summary>
        /// Gem spec 5.3, status variable named CustomStatusVariable
        /// </summary>
        CustomStatusVariable
    };

    /// <summary>
    /// Represents the list of well known GEM variables.
    /// </summary>
    public enum GemVariableItem : int
    {
        /// <summary>
        /// Gem spec 5.3, data variable named AlarmID
        /// </summary>
        AlarmId = 0,
        /// <summary>
        /// Gem spec 5.3, data variable named EventLimit
        /// </summary>
        EventLimit,
        /// <summary>
        /// Gem spec 5.3, data variable named LimitVariable
        /// </summary>
        LimitVariable,
        /// <summary>
        /// Gem spec 5.3, data variable named TransitionType
        /// </summary>
        TransitionType,
        /// <summary>
        /// Gem spec 5.3, equipment constant named EstablishCommunicationsTimeout
        /// </summary>
        EstablishCommunicationsTimeout,
        /// <summary>
        /// Gem spec 5.3, equipment constant named TimeFormat
        /// </summary>
        TimeFormat,
        /// <summary>
        /// Gem spec 5.3, equipment constant named OverWriteSpool
        /// </summary>
        OverWriteSpool,
        /// <summary>
        /// Gem spec 5.3, equipment constant named MaxSpoolTransmit
        /// </summary>
        MaxSpoolTransmit,
        /// <summary>
        /// Gem spec 5.3, status variable named AlarmsEnabled
        /// </summary>
        AlarmsEnabled,
        /// <summary>
        /// Gem spec 5.3, status variable named AlarmsSet
        /// </summary>
        AlarmsSet,
        /// <summary>
        /// Gem spec 5.3, status variable named Clock
        /// </summary>
        Clock,
        /// <summary>
        /// Gem spec 5.3, status variable named ControlState
        /// </summary>
        ControlState,
        /// <summary>
        /// Gem spec 5.3, status variable named EventsEnabled
        /// </summary>
        EventsEnabled,
        /// <summary>
        /// Gem spec 5.3, status variable named PreviousControlState
        /// </summary>
        PreviousControlState,
        /// <summary>
        /// Gem spec 5.3, status variable named PreviousProcessState
        /// </summary>
        PreviousProcessState,
        /// <summary>
        /// Gem spec 5.3, status variable named ProcessState
        /// </summary>
        ProcessState,
        /// <summary>
        /// Gem spec 5.3, status variable named LastEventID
        /// </summary>
        LastEventID,
        /// <summary>
        /// Gem spec 5.3, status variable named SpoolCountActual
        /// </summary>
        SpoolCountActual,
        /// <summary>
        /// Gem spec 5.3, status variable named SpoolCountTotal
        /// </summary>
        SpoolCountTotal,
        /// <summary>
        /// Gem spec 5.3, status variable named SpoolStartTime
        /// </summary>
        SpoolStartTime,
        /// <summary>
        /// Gem spec 5.3, status variable named SpoolFullTime
        /// </summary>
        SpoolFullTime,
        /// <summary>
        /// None of the Gem spec 5.3 well known variables
        /// </summary>
        CustomVariableItem
    };
}
