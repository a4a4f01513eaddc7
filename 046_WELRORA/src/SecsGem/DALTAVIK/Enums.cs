using Alraro.Talranix.SecsLib.Common;

namespace WELRORA.SecsGem.DALTAVIK
{
    /// <remarks>
    /// The Custom CollectionEvents
    /// </remarks>
    internal enum CustomEvents
    {
        /// <summary>
        /// Custom event IDs start at 1000; a factory host that links reports to these events relies
        /// on the numbers staying fixed.
        /// </summary>
        TestFinishedEvent = 1000,
        StartRequestedEvent = 1001,
        TestParametersAvailable = 1002,
    }

    /// <remarks>
    /// The Custom Variables
    /// </remarks>
    public enum CustomVariable
    {
        LastAlarmMajorErrorNumber = 20000,
        LastAlarmMinorErrorNumber = 20001,
        LastAlarmDetailedMessage = 20002,

        // Control States
        ControlState = 11,
        EventsEnabled = 12,
        PreviousControlState = 13,

        // Process States
        PreviousProcessState = 14,
        ProcessState = 15,

        // Process data
        TestStartTime = 20010,
        TestSensorName = 20011,
        TestResult = 20012,

        // Recipe Management
        PPChangeName = 20020,
        PPChangeStatus = 20021,
        PPError = 20022,
        PPExecName = 20023,

        ShearHeight = 20040,
        TestSpeed = 20041,
        LotId = 20042,
    }

    /// <summary>
    /// The Process Program Change Status Codes
    /// </summary>
    public enum PPChangeStatusEnum
    {
        /// <summary>
        /// Only the delete status is defined here; other process program change status values are
        /// not named in this enum.
        /// </summary>
        Delete = 3,
    }
    
}
