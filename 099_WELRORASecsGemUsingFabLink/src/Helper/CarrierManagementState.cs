/*
 * Carrier handling states listed in order from Empty to ReadyToUnload; Empty is 0, the default of
 * an unset field.
 */
namespace WELRORA.SecsGemUsingFabLink.Helper
{
    public enum CarrierManagementState
    {
        Empty,
        Present,
        Clamped,
        CarrierIdRead,
        CarrierIdConfirmed,
        DoorOpened,
        SlotMapRead,
        SlotMapConfirmed,
        SubstrateIdsRead,
        ProcessJobReceived,
        WaitingForProcessStart,
        ProcessStarted,
        ProcessFinished,
        ReadyToUnload,
    }
}
