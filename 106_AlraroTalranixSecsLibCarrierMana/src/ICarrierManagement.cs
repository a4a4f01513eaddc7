/*
 * Combines the equipment notifications with load port management, checked carrier state
 * transitions for ID, slot map and accessing status, and an event for each host carrier action
 * request.
 */
using System;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public interface ICarrierManagement : ICarrierEquipmentAccess
    {
        event System.EventHandler<CarrierActionEventArgs> CarrierActionRequestEvent;

        # region load port
        LoadPort CreateLoadPort(byte portNumber);
        void DestroyLoadPort(byte portNumber);
        bool IsValidLoadPortId(byte portNumber);
        void ChangeTransferStatus(byte portId, LoadPortTransferState portTransferState);
        #endregion

        # region carrier
        bool StateTransition(CarrierObject carrier, CarrierIDStatus to);
        bool StateTransition(CarrierObject carrier, CarrierSlotMapStatus to);
        bool StateTransition(CarrierObject carrier, CarrierAccessingStatus to);
        #endregion


    }
}
