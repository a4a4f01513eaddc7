/*
 * Adapts a parallel-port Condor channel to the base interface by forwarding every call unchanged
 * to one inner channel. The inner channel is created in the constructor with automatic driver
 * selection, and all later calls reuse it.
 */
using System;
using WELRORA.CondorCommunicationShared;

namespace WELRORA.CondorCommunication
{
    class CommunicateLikeCondorWcfServer : ICommunicateLikeCondorBase
    {
		private ICommunicateLikeCondorBase m_comm;

        public CommunicateLikeCondorWcfServer(ushort portAddress)
		{
			// The ushort port address widens to the factory's ulong parameter. The factory returns
			// null when the port does not answer CommunicationOk, so m_comm is null in that case.
			m_comm = CommunicationFactory.GetCondorCommunicationChannelUsingPCPrinterPort(portAddress, EnCondorCommunicationOptions.Automatic);
		}

        public bool GetCommunicationStatus(out bool toolProtectionError)
        {
            return m_comm.GetCommunicationStatus(out toolProtectionError);
        }

        public void SendCommand(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, bool ignoreTimeouts)
        {
            m_comm.SendCommand(busAddress, nodeAddress, command, sCommand, data, ignoreTimeouts);
        }

        public byte[] SendCommandGetAnswer(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, bool ignoreTimeouts)
        {
            return m_comm.SendCommandGetAnswer(busAddress, nodeAddress, command, sCommand, data, ignoreTimeouts);
        }

        public void SendCommandNoWait(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, TimeSpan lockTime)
        {
            m_comm.SendCommandNoWait(busAddress, nodeAddress, command, sCommand, data, lockTime);
        }

        public bool CommunicationOk()
        {
            return m_comm.CommunicationOk();
        }

        public void ChangeCommunicationParameters(bool checkTransmissionOfCmdParameters)
        {
            m_comm.ChangeCommunicationParameters(checkTransmissionOfCmdParameters);
        }
    }
}
