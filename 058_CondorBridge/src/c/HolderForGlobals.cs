/*
 * Keeps a process-wide table of up to three Condor communication channels and lets callers reach
 * them through plain integer handles, which are indexes into that table.
 * GetCondorCommunicationChannel asks CommunicationFactory4Clarion for a channel, puts it in the
 * first empty slot and returns that slot's index. It returns -1 when no channel was made or every
 * slot is taken. Every other method takes such a handle, checks it, and passes its remaining
 * arguments to the stored channel. ReleaseCondorCommunicationChannel disposes the channel when it
 * implements IDisposable and empties the slot, so the index can be handed out again.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WELRORA.CondorCommunication;
using WELRORA.CondorCommunicationShared;
using WELRORA.UtilsManaged;

namespace c
{
    /// <summary>
    /// Thrown by the forwarding methods when a handle lies outside 0 to channels.Length - 1. With
    /// the current table size, that range is 0 to 2.
    /// </summary>
    class WrongHandleException : ApplicationException
    {
    }

    /// <summary>
    /// Thrown when a handle is in range but its slot holds no channel, for example after the handle
    /// was released or before any channel was stored there.
    /// </summary>
    class NoHandleFoundException : ApplicationException
    {
    }

    class HolderForGlobals
    {
        /// <summary>
        /// Slot table shared by all callers. A slot's index is the handle returned to the caller,
        /// and null marks a free slot. The array length is the limit on simultaneous channels.
        /// </summary>
        private static ICommunicateLikeCondorForClarion[] channels = new ICommunicateLikeCondorForClarion[3];

        public static int GetCondorCommunicationChannel(uint portAddress, EnCondorCommunicationOptions portIODriverOptions, string logicalName)
        {
            Debug.WriteLine("HolderForGlobals4Clarion::GetCondorCommunicationChannel");
            
            ICommunicateLikeCondorForClarion channel = CommunicationFactory4Clarion.GetCondorCommunicationChannel(portAddress,portIODriverOptions,logicalName);

            if (null == channel)
            {
                Trace.WriteLine("GetCondorCommunicationChannel: no channel");
                return -1; // what is wrong with INVALID_HANDLE_VALUE ??
            }

            // First-fit search. With slots 0 and 2 occupied and slot 1 free, the new channel goes
            // into slot 1 and the call returns 1.
            for (int i = 0; i < channels.Length; ++i)
            {
                if (null == channels[i])
                {
                    channels[i]=channel;
                    return i;
                }
            }

            // Reached only when all slots already hold a channel.
            Trace.WriteLine(String.Format("Cannot control more then {0} Condors simultanously", channels.Length));
            return -1; // what is wrong with INVALID_HANDLE_VALUE ??
        }

        public static void ReleaseCondorCommunicationChannel(Int32 handle)
        {
            Debug.WriteLine(String.Format("ReleaseCondorCommunicationChannel({0})",handle));

            // -1 is what GetCondorCommunicationChannel returns on failure, so releasing it only
            // logs and changes nothing. Any other out-of-range handle falls through both branches
            // without effect.
            if (handle == -1) // INVALID_HANDLE_VALUE
            {
                Debug.WriteLine(String.Format("INVALID_HANDLE_VALUE"));
            }
            else if (handle < channels.Length && handle >= 0)
            {
                // Yields null for a channel that does not implement IDisposable or for a slot that
                // is already empty. Releasing the same handle twice therefore does not throw, and
                // the slot is cleared either way.
                IDisposable disposable = channels[handle] as IDisposable;
                if (null != disposable)
                {
                    disposable.Dispose();
                }
                channels[handle] = null;
            }
        }

        /// <summary>
        /// MarshalAs U1 makes each bool parameter cross the interop boundary as a single byte.
        /// </summary>
        public static void Send(int handle, BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] data, byte timeOut, byte nrORetriesOnHandshakeTimeOut, 
            [MarshalAs(UnmanagedType.U1)]
            bool checkTransmissionOfCmdParameters, 
            [MarshalAs(UnmanagedType.U1)]
            bool updateStatus)
        {
            // Same two-step check as every forwarding method. The range is tested first, so a
            // handle such as 3 or -5 raises WrongHandleException before the array is indexed. The
            // slot is tested next, so a released handle raises NoHandleFoundException.
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                channel.Send(busAddress, nodeAddress, subAddress, command, data, timeOut, nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters, updateStatus);
            }
            else
            {
                throw new WrongHandleException();
            }
        }

        /// <summary>
        /// Returns whatever status the channel's Wait yields; no status is kept in this class.
        /// </summary>
        public static EnCondorCommunicationStatus Wait(int handle)
        {
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                return channel.Wait();
            }
            else
            {
                throw new WrongHandleException();
            }
        }

        /// <summary>
        /// Returns the byte array produced by the channel's Receive for the given mask.
        /// </summary>
        public static byte[] Receive(int handle, byte mask, 
            [MarshalAs(UnmanagedType.U1)]
            bool updateStatus)
        {
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                return channel.Receive(mask);
            }
            else
            {
                throw new WrongHandleException();
            }
        }

        public static EnCondorCommunicationStatus Status(int handle)
        {
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                return channel.Status();
            }
            else
            {
                throw new WrongHandleException();
            }
        }

        /// <summary>
        /// The return attribute marshals the result as one byte, matching the one-byte bool
        /// parameters of the other methods.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Ok(int handle)
        {
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                return channel.Ok();
            }
            else
            {
                throw new WrongHandleException();
            }
        }

        public static void SendNibble(int handle, byte cmd, byte nibble)
        {
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                channel.SendNibble(cmd, nibble);
            }
            else
            {
                throw new WrongHandleException();
            }
        }

        public static byte ReceiveNibble(int handle, byte cmd, byte nibbleIn)
        {
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                return channel.ReceiveNibble(cmd, nibbleIn);
            }
            else
            {
                throw new WrongHandleException();
            }
        }

        /// <summary>
        /// status is passed by reference straight to the channel, so whatever the channel writes
        /// into it reaches the caller. On a bad handle the exception is raised before status is
        /// touched.
        /// </summary>
        public static byte[] SendReceive(int handle, byte nrORetriesOnHandshakeTimeOut, 
            [MarshalAs(UnmanagedType.U1)]
            bool checkTransmissionOfCmdParameters, BusAddress busAddress, byte nodeAddress, byte subAddress, byte command, byte[] data, byte timeOut, byte mask, ref EnCondorCommunicationStatus status)
        {
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                return channel.SendReceive(nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters, busAddress, nodeAddress, subAddress, command, data, timeOut, mask, ref status);
            }
            else
            {
                throw new WrongHandleException();
            }
        }

        /// <summary>
        /// packages is forwarded as the same array reference, without any check of its contents
        /// here. The method returns nothing itself.
        /// </summary>
        public static void MultipleSendReceive(int handle, byte nrORetriesOnHandshakeTimeOut, 
            [MarshalAs(UnmanagedType.U1)]
            bool checkTransmissionOfCmdParameters, 
            ManagedSendReceivePackage[] packages)
        {
            if (handle >= 0 && handle < channels.Length)
            {
                ICommunicateLikeCondorForClarion channel = channels[handle];
                if (null == channel)
                {
                    throw new NoHandleFoundException();
                }
                channel.MultipleSendReceive(nrORetriesOnHandshakeTimeOut, checkTransmissionOfCmdParameters, packages);
            }
            else
            {
                throw new WrongHandleException();
            }
        }
    }
}
