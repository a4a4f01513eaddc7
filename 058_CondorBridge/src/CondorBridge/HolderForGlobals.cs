/*
 * Keeps a fixed table of up to three Condor communication channels and hands out their slot
 * indexes as integer handles. GetCondorCommunicationChannel opens a channel through the factory
 * and stores it in a free slot. Every other call takes that handle, checks its range and forwards
 * the work to the stored channel. ReleaseCondorCommunicationChannel disposes the channel and frees
 * the slot for reuse. All state lives in one static array shared by all callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

using WELRORA.CondorDevices;
using WELRORA.CondorCommunication;

namespace CondorBridge
{
    internal class HolderForGlobals
    {
        // ----------------------------------------------------------------------

        public static Int32 GetCondorCommunicationChannel(UInt32 portAddress, EnCondorCommunicationOptions portIODriverOptions, string logicalName)
        {
            Debug.WriteLine("HolderForGlobals4Clarion::GetCondorCommunicationChannel");

            // The factory signals failure with null, and the caller then gets -1 instead of a
            // handle.
            ICommunicateLikeCondorForClarion clConnetion = CommunicationFactory4Clarion.GetCondorCommunicationChannel(portAddress, portIODriverOptions, logicalName);
            if (clConnetion == null)
            {
                Trace.WriteLine("GetCondorCommunicationChannel: no channel");
                return -1;
            }

            // First-fit search: from an empty table, three calls return handles 0, 1 and 2. After
            // ReleaseCondorCommunicationChannel(1), the next call returns 1 again because it is
            // the lowest null slot.
            for (int i = 0; i < channels.Length; i++)
                if (channels[i] == null)
                {
                    channels[i] = clConnetion;
                    return i;
                }

            // The table is full, so the channel just created is not stored and -1 is returned, the
            // same value used for a factory failure.
            Trace.WriteLine(String.Format("Cannot control more then {0} Condors simultanously", channels.Length));
            return -1;
        }

        public static void ReleaseCondorCommunicationChannel(int handle)
        {
            Debug.WriteLine(String.Format("ReleaseCondorCommunicationChannel({0})", handle));

            // -1 is the value GetCondorCommunicationChannel returns on failure, so releasing it
            // only logs. Any other out-of-range handle, such as 5 or -2, falls through both
            // branches and does nothing.
            if (handle == -1)
            {
                // With no format arguments, String.Format returns the literal text unchanged.
                Debug.WriteLine(String.Format("INVALID_HANDLE_VALUE", new object[] { }));
            }
            else if (handle < channels.Length && handle >= 0)
            {
                // The channel is disposed only when its runtime type implements IDisposable.
                IDisposable disposableChannel = channels[handle] as IDisposable;
                if (disposableChannel != null)
                    disposableChannel.Dispose();
                // The slot is cleared whether or not disposal happened, so the next
                // GetCondorCommunicationChannel can reuse this index.
                channels[handle] = null;
            }
        }


        // ----------------------------------------------------------------------

        static ICommunicateLikeCondorForClarion[] channels = new ICommunicateLikeCondorForClarion[3];

        // ----------------------------------------------------------------------

        public static void Send(int handle, BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] data, byte timeOut, byte nrORetriesOnHandshakeTimeOut, [MarshalAs(UnmanagedType.U1)] Boolean checkTransmissionOfCmdParameters, [MarshalAs(UnmanagedType.U1)] Boolean updateStatus)
        {
            // The same range check guards each forwarding method: a handle below 0 or at least
            // channels.Length, including -1, raises WrongHandleException rather than indexing the
            // array.
            if (handle >= 0 && handle < channels.Length)
                channels[handle].Send(busAddress, nodeAddress, subAddress, command, data, timeOut, nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters, updateStatus);
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------

        public static EnCondorCommunicationStatus Wait(int handle)
        {
            // Returns whatever status the channel's Wait reports for the handle's stored channel.
            if (handle >= 0 && handle < channels.Length)
                return channels[handle].Wait();
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------

        public static byte[] Receive(int handle, byte mask, [MarshalAs(UnmanagedType.U1)] Boolean updateStatus)
        {
            // Only the mask is passed on to the channel; the updateStatus argument is not
            // forwarded.
            if (handle >= 0 && handle < channels.Length)
                return channels[handle].Receive(mask);
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------

        public static EnCondorCommunicationStatus Status(int handle)
        {
            // Reports the status from the channel stored under this handle.
            if (handle >= 0 && handle < channels.Length)
                return channels[handle].Status();
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------

        [return:MarshalAs(UnmanagedType.U1)]
        public static bool Ok(int handle)
        {
            // The U1 return marshalling sends the result to native callers as a single byte.
            if (handle >= 0 && handle < channels.Length)
                return channels[handle].Ok();
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------

        public static void SendNibble(int handle, byte cmd, byte nibble)
        {
            // Forwards the command and nibble unchanged to the stored channel.
            if (handle >= 0 && handle < channels.Length)
                channels[handle].SendNibble(cmd, nibble);
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------

        public static byte ReceiveNibble(int handle, byte cmd, byte nibbleIn)
        {
            // Returns the byte produced by the channel's ReceiveNibble for this command and input
            // nibble.
            if (handle >= 0 && handle < channels.Length)
                return channels[handle].ReceiveNibble(cmd, nibbleIn);
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------

        public static byte[] SendReceive(int handle, byte nrORetriesOnHandshakeTimeOut, [MarshalAs(UnmanagedType.U1)] Boolean checkTransmissionOfCmdParameters,
            BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] data, byte timeOut, byte mask, ref EnCondorCommunicationStatus status)
        {
            // The status argument is passed by reference, so the channel can write its result
            // status back to the caller.
            if (handle >= 0 && handle < channels.Length)
                return channels[handle].SendReceive(nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters,
                    busAddress, nodeAddress, subAddress, command, data, timeOut, mask,  ref status);
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------

        public static void MultipleSendReceive(int handle, byte nrORetriesOnHandshakeTimeOut, [MarshalAs(UnmanagedType.U1)] Boolean checkTransmissionOfCmdParameters, ManagedSendReceivePackage[] packages)
        {
            // The packages array is handed to the channel as is, and the method returns nothing
            // itself.
            if (handle >= 0 && handle < channels.Length)
                channels[handle].MultipleSendReceive(nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters, packages);
            else
                throw new WrongHandleException();
        }

        // ----------------------------------------------------------------------
    }


}
