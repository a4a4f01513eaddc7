namespace WELRORA.SecsGemUsingFabLink.Helper
{
    /// <summary>
    /// The GEM collection events of this equipment, sent to the host by name. The numbers are
    /// those of the same events in <see cref="CustomEvents"/>.
    /// </summary>
    public enum GemCollectionEvent : uint
    {
        EquipmentOffline = 0,
        ControlStateLocal = 1,
        ControlStateRemote = 2,
        OperatorCommandIssued = 3,
        ProcessingStarted = 4,
        ProcessingCompleted = 5,
        ProcessingStopped = 6,
        ProcessingStateChange = 7,
        AlarmDetected = 8,
        AlarmCleared = 9,
        OperatorEquipmentConstantChange = 10,
        LimitZoneTransition = 11,
        ProcessProgramChange = 12,
        ProcessRecipeSelected = 13,
        MaterialReceived = 14,
        MaterialRemoved = 15,
        SpoolingActivated = 16,
        SpoolingDeactivated = 17,
        SpoolTransmitFailure = 18,
        MessageRecognition = 19,
        AccessModeChanged = 20,
        PortTransferStateChanged = 21,
        AssociationStateChanged = 22,
        CarrierIdReadFailed = 23,
        CarrierObjectStatusChanged = 24,
        PRJobStateChange = 25,
        ControlJobStateChanged = 26,
        CustomEvent = 27,
        PPChangeEvent = 31,
        StripIDRead = 1010,
    }
}
