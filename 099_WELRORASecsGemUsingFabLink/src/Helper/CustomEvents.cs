/*
 * Named numeric values for events, every one set explicitly, so reordering members never changes a
 * number but editing a value does. The values fall in two ranges: the GemCollectionEvent members
 * from 0 upward and the equipment-specific members from 1000.
 */
namespace WELRORA.SecsGemUsingFabLink.Helper
{
    public enum CustomEvents
    {

        /// <summary>
        /// Values 0 to 27 run without gaps; the next member is 31, so 28 to 30 are not used.
        /// </summary>
        GemCollectionEventEquipmentOffline = 0,
        GemCollectionEventControlStateLocal = 1,
        GemCollectionEventControlStateRemote = 2,
        GemCollectionEventOperatorCommandIssued = 3,
        GemCollectionEventProcessingStarted = 4,
        GemCollectionEventProcessingCompleted = 5,
        GemCollectionEventProcessingStopped = 6,
        GemCollectionEventProcessingStateChange = 7,
        GemCollectionEventAlarmDetected = 8,
        GemCollectionEventAlarmCleared = 9,
        GemCollectionEventOperatorEquipmentConstantChange = 10,
        GemCollectionEventLimitZoneTransition = 11,
        GemCollectionEventProcessProgramChange = 12,
        GemCollectionEventProcessRecipeSelected = 13,
        GemCollectionEventMaterialReceived = 14,
        GemCollectionEventMaterialRemoved = 15,
        GemCollectionEventSpoolingActivated = 16,
        GemCollectionEventSpoolingDeactivated = 17,
        GemCollectionEventSpoolTransmitFailure =18,
        GemCollectionEventMessageRecognition = 19,
        GemCollectionEventAccessModeChanged = 20,
        GemCollectionEventPortTransferStateChanged = 21,
        GemCollectionEventAssociationStateChanged = 22,
        GemCollectionEventCarrierIdReadFailed = 23,
        GemCollectionEventCarrierObjectStatusChanged =24,
        GemCollectionEventPRJobStateChange = 25,
        GemCollectionEventControlJobStateChanged = 26,
        GemCollectionEventCustomEvent = 27,
        GemCollectionEventPPChangeEvent = 31,

        /// <summary>
        /// The equipment-specific range runs from 1000 to 1016, with 1002, 1009 and 1013 left
        /// unused.
        /// </summary>
        TestFinished = 1000,
        StartRequested = 1001,
        Alarm = 1003,
        TestFinishedEventImc = 1004,
        TestFinishedEventPeakForce = 1005,
        TestFinishedEventPeakForcePicturePath = 1006,
        TestFinishedEventPeakForceAndDistance = 1007,
        TestFinishedEventPeakForceAndPelrebex =1008,
        StripIDRead =1010,
        StripUnloaded =1011,
        StripProcessingComplete = 1012,
        SampleClosedPeakForce = 1014,
        StripIDFail = 1015,
        StripMapFail = 1016,
    }
}
