using System;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Requests
{
    /// <summary>
    /// Represents a tracker synchronize response.
    /// </summary>
    public class SynchronizeTrackerResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Creates an instance of the <see cref="SynchronizeTrackerResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public SynchronizeTrackerResponse(bool acknowledge) : base(acknowledge)
        {
        }

        /// <summary>
        /// Gets the default tracking state.
        /// </summary>
        public TrackingState State { get; set; }

        /// <summary>
        /// Gets the default cause for which a tracker is in the Blocked state. 
        /// This field is set to null for other state.  
        /// </summary>
        public BlockedReason? BlockedReason { get; set; }

        /// <summary>
        /// Gets the default string description for the cause for which a tracker is in the Blocked state. 
        /// This field is set to null for other state.
        /// </summary>
        public String BlockedReasonText { get; set; }

        /// <summary>
        /// Gets the default name of task in progress for Busy state. 
        /// This field is sent as set to null for any other state.
        /// </summary>
        public String TaskName { get; set; }

        /// <summary>
        /// Gets the default task type for Busy state.
        /// This field is sent as set to null for any other state.
        /// </summary>
        public TaskType? TaskType { get; set; }
    }
}
