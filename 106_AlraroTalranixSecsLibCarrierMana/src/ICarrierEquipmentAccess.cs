/*
 * Equipment-side notifications about carriers on a load port: placement, removal, and the results
 * or failures of ID, slot map and content map reads, each addressed by load port number.
 */
using System;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public interface ICarrierEquipmentAccess
    {
        // called from client

        void CarrierPlaced(byte loadPort);
        void CarrierPlaced(byte loadPort, string carrierID);
        void CarrierRemoved(byte loadPort);

        void CarrierIDRead(byte loadPort, String carrierID);
        void CarrierIDReadFailed(byte loadPort);

        void SlotMapRead(byte loadPort, SlotStatus[] slotMap);
        void SlotMapReadFailed(byte loadPort);

        void ContentMapRead(byte loadPort, CarrierContent[] contentMap);
    }
}
