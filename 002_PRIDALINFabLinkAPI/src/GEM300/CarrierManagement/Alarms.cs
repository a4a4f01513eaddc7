namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    /// <summary>
    /// Alarm names used in alarm notifications; the strings are the identifiers the host sees.
    /// </summary>
    public static class Alarms
    {
        /// <summary>
        /// Carrier access violation
        /// </summary>
        public static readonly string AccessMode = "AccessModeViolation";

        /// <summary>
        /// Carrier manual access violation
        /// </summary>
        public static readonly string ManualAccessMode = "ManualAccessModeViolation";

        /// <summary>
        /// Something wrong with load port's transitions
        /// </summary>
        public static readonly string LoadPortOutOfService = "AttemptToUseOutOfServiceLoadPort";

        /// <summary>
        /// Carrier/host parallel IO communication problem
        /// </summary>
        public static readonly string ParallelIO = "PIOFailure";

        /// <summary>
        /// Carrier presence error at the port 
        /// </summary>
        public static readonly string CarrierPresence = "CarrierPresenceError";

        /// <summary>
        /// Duplicate carrier ID is reported from reader. 
        /// </summary>
        public static readonly string DuplicateCarrier = "DuplicateCarrierID";

        /// <summary>
        /// Carrier verification failure 
        /// </summary>
        public static readonly string CarrierVerification = "CarrierVerificationFailure";

        /// <summary>
        /// Reading the slot map from the slot map reader wasn’t possible 
        /// </summary>
        public static readonly string SlotMapRead = "SlotMapReadFailed";
        
        /// <summary>
        /// Slot map verification failure 
        /// </summary>
        public static readonly string SlotMapVerification = "SlotMapVerificationFailed";
    }
}
