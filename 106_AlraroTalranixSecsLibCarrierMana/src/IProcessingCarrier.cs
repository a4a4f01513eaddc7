/*
 * Carrier contract for the object service, with a fixed capacity and a status and wafer ID for
 * each slot, read and written by slot ID.
 */
using Alraro.Talranix.SecsLib.ObjectServices;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public interface IProcessingCarrier : IOssObject
    {
        byte Capacity { get; }

        SlotStatus GetSlotState(uint slotID);
        void SetSlotState(uint slotID, SlotStatus state);

        string GetWaferID(uint slotID);
        void SetWaferID(uint slotID, string waferID);
    }
}
