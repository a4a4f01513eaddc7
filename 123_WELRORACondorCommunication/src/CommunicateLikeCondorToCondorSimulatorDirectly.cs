using System;
using WELRORA.CondorCommunication;

namespace WELRORA.CondorSimulator
{
    /// <summary>
    /// Plain stand-in for the Condor, used when no Condor is connected (setting fallbackToSimulator):
    /// it accepts every command, reports no error, answers every command with
    /// BaseCondorCommunication.NrOfDataBytes zero bytes and passes the nibble echo test
    /// (NODE_CHK answers nibble XOR magicValue).
    /// </summary>
    public class CommunicateLikeCondorToCondorSimulatorDirectly : ICommunicateLikeCondorBase, ICommunicateLikeCondorForClarion
    {
        /// <summary>
        /// Only this command gets the echo answer in ReceiveNibble; every other command answers 0.
        /// </summary>
        private const byte NodeCheck = 120;

        public bool GetCommunicationStatus(out bool toolProtectionError)
        {
            toolProtectionError = false;
            return true;
        }

        /// <summary>
        /// Commands are accepted and dropped; nothing is stored, so later answers never reflect
        /// what was sent.
        /// </summary>
        public void SendCommand(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, bool ignoreTimeouts)
        {
        }

        public byte[] SendCommandGetAnswer(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, bool ignoreTimeouts)
        {
            // A new zero-filled array is returned on every call, so a caller may change it without
            // affecting other answers.
            return new byte[BaseCondorCommunication.NrOfDataBytes];
        }

        public void SendCommandNoWait(BusAddress busAddress, byte nodeAddress, byte command, string sCommand, byte[] data, TimeSpan lockTime)
        {
        }

        public bool CommunicationOk()
        {
            return true;
        }

        public void ChangeCommunicationParameters(bool checkTransmissionOfCmdParameters)
        {
        }

        public void Send(BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] data, byte timeOut,
            byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, bool updateStatus)
        {
        }

        public EnCondorCommunicationStatus Wait()
        {
            // Wait, Status and SendReceive all report status 0.
            return 0;
        }

        public byte[] Receive(byte mask)
        {
            return new byte[BaseCondorCommunication.NrOfDataBytes];
        }

        public EnCondorCommunicationStatus Status()
        {
            return 0;
        }

        public bool Ok()
        {
            return true;
        }

        public void SendNibble(byte cmd, byte nibble)
        {
        }

        public byte ReceiveNibble(byte cmd, byte nibble)
        {
            // The answer is the nibble XOR magicValue, the echo a real node gives on NODE_CHK.
            return cmd == NodeCheck ? (byte)(nibble ^ BaseCondorCommunication.magicValue) : (byte)0;
        }

        public byte[] SendReceive(byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, BusAddress busAddress, byte nodeAddress,
            byte subAddress, byte command, byte[] data, byte timeOut, byte mask, ref EnCondorCommunicationStatus status)
        {
            status = 0;
            return new byte[BaseCondorCommunication.NrOfDataBytes];
        }

        public void MultipleSendReceive(byte nrORetriesOnHandshakeTimeOut, bool checkTransmissionOfCmdParameters, ManagedSendReceivePackage[] packages)
        {
            // Each package gets its own fresh zero buffer and status 0, as one SendReceive would
            // give; a null array throws.
            foreach (ManagedSendReceivePackage package in packages)
            {
                package.dataReceived = new byte[BaseCondorCommunication.NrOfDataBytes];
                package.status = 0;
            }
        }
    }
}
