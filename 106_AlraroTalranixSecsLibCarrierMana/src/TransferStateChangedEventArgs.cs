/*
 * Event data a load port sends after an accepted transfer state change. It carries the port number
 * and the new state, but not the previous one.
 */
using System;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public class TransferStateChangedEventArgs : EventArgs
    {
        public ushort PortId { get; private set; }
        public LoadPortTransferState PortTransferState { get; private set; }

        public TransferStateChangedEventArgs(ushort port, LoadPortTransferState state)
        {
            PortId = port;
            PortTransferState = state;
        }
    }
}
