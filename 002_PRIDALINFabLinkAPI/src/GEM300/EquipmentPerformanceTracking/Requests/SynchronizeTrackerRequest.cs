using PRIDALIN.FabLink.API.Internal;

namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Requests
{
    /// <summary>
    /// Represents a tracker synchronize request.
    /// </summary>
    public class SynchronizeTrackerRequest
    {
        /// <summary>
        /// data must not be null, since its members are read with no check. Blocked and task fields
        /// are copied as they are, null when not in use.
        /// </summary>
        internal SynchronizeTrackerRequest(string trackerId, EptData data)
        {
            TrackerId = trackerId;
            State = data.State;
            BlockedReason = data.BlockedReason;
            BlockedReasonText = data.ReasonText;
            TaskName = data.TaskName;
            TaskType = data.TaskType;
        }

        /// <summary>
        /// Gets the identifier of the tracker to synchronize.
        /// </summary>
        public string TrackerId { get; }
        /// <summary>
        /// Gets the tracking state.
        /// </summary>
        public TrackingState State { get; }

        /// <summary>
        /// Gets the cause for which a tracker is in the Blocked state. 
        /// This field is set to null for other state.  
        /// </summary>
        public BlockedReason? BlockedReason { get; }

        /// <summary>
        /// Gets the string description for the cause for which a tracker is in the Blocked state. 
        /// This field is set to null for other state.
        /// </summary>
        public string BlockedReasonText { get; }

        /// <summary>
        /// Gets the name of task in progress for Busy state. 
        /// This field is sent as set to null for any other state.
        /// </summary>
        public string TaskName { get; }

        /// <summary>
        /// Gets the task type for Busy state.
        /// This field is sent as set to null for any other state.
        /// </summary>
        public TaskType? TaskType { get; }
    }
}
