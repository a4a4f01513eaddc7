/*
 * Builds a Condor channel by trying the USB-to-digital-IO adapter first, then the PC printer port,
 * then the in-process simulator if the fallbackToSimulator setting is on. If none applies, it
 * returns null. The USB and printer-port channels are wrapped in CommunicateLikeCondorExtended
 * only after CommunicationOk succeeds, so a channel returned from those paths has answered once. A
 * DllNotFoundException from the USB attempt is rethrown, while every other exception there is only
 * traced and the search goes on.
 */
using System.Diagnostics;
using WELRORA.CondorCommunicationShared;
using WELRORA.CondorSimulator;
using WELRORA.UtilsManaged;
using System;

namespace WELRORA.CondorCommunication
{
    public static class CommunicationFactory
    {
        public static ICommunicateLikeCondorExtended GetCondorCommunicationChannel(ulong portAddress, EnCondorCommunicationOptions portIODriverOptions)
        {
            try
            {
                // Returns null rather than throwing when the adapter does not answer; in that case
                // the parallel port is tried next.
                ICommunicateLikeCondorExtended usbChannel = GetCondorCommunicationChannelUsingUsb();
                if (usbChannel != null)
                {
                    return usbChannel;
                }
            }
            catch (NoUsbToDigitalIOConverterException e)
            {
                // A missing adapter or a disconnected device is an expected outcome, so it is
                // traced as expected and the printer port is tried next.
                Trace.WriteLine(Utils.DescribeExpectedException(e));
            }
            catch (CondorDisconnectedException e)
            {
                Trace.WriteLine(Utils.DescribeExpectedException(e));
            }
            catch (System.DllNotFoundException)
            {
                // Rethrowing lets a missing native library escape to the caller instead of falling
                // back to the printer port.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is traced in full but still falls through to the printer-port
                // attempt.
                Trace.WriteLine(Utils.DescribeException(e));
            }

            Trace.WriteLine("Calling GetCondorCommunicationChannelUsingPCPrinterPort");
            ICommunicateLikeCondorExtended toReturn = GetCondorCommunicationChannelUsingPCPrinterPort(portAddress, portIODriverOptions);
            if (toReturn != null)
            {
                return toReturn;
            }

            Trace.WriteLine("fallbackToSimulator = " + Settings.Default.fallbackToSimulator);
            if(Settings.Default.fallbackToSimulator)
            {
                Trace.WriteLine(Environment.NewLine + "Calling GetCondorCommunicationChannelToSimulator!" + Environment.NewLine);
                return GetCondorCommunicationChannelToSimulator();
            } 
            
            // Reached only when the printer port did not answer and the simulator fallback is
            // disabled.
            return null;
        }

        public static ICommunicateLikeCondorExtended GetCondorCommunicationChannelUsingPCPrinterPort(ulong portAddress, EnCondorCommunicationOptions portIODriverOptions)
        {
			// The parameter-transmission check is off here. The Clarion factory passes true for
			// the same channel type.
			const bool checkTxOfCmdParameters = false;
			IBasicPortIO portIo = CommunicationFactorySupport.GetPortIO(portIODriverOptions);
            ICommunicateLikeCondorBase toReturn = new CommunicateLikeCondorBaseOverParallelPort(portAddress, portIo, checkTxOfCmdParameters);

			// A channel that fails its first CommunicationOk is dropped, and the caller gets null.
			if(toReturn != null && toReturn.CommunicationOk())
            {
                return new CommunicateLikeCondorExtended(toReturn);
            }

			return null;
		}

		public static ICommunicateLikeCondorExtended GetCondorCommunicationChannelUsingUsb()
		{
			ICommunicateLikeCondorBase condorComm = new CommunicateLikeCondorBaseOverUsbExtender("vid_04d8", "pid_ff13", "\\mchp_ep1", "INT");
			if (condorComm != null && condorComm.CommunicationOk())
			{
                Trace.WriteLine("Device detected at the other side of the USB to DigIO converter");
                return new CommunicateLikeCondorExtended(condorComm);
			}

			return null;
		}

		/// <summary>
		/// for testing only
		/// </summary>
        public static ICommunicateLikeCondorExtended GetCondorCommunicationChannelUsingSimulator()
        {
			// Connects to a named pipe on the local machine ("."). No CommunicationOk check is
			// made, so the wrapper is returned even if nothing listens.
			ICommunicateLikeCondorBase condorComm = new CommunicateLikeCondorBaseOverNamedPipeClient(".", "simcondor");
            return new CommunicateLikeCondorExtended(condorComm);
        }

		public static ICommunicateLikeCondorExtended GetCondorCommunicationChannelToSimulator()
		{
			// The in-process simulator is wrapped without any communication check.
			ICommunicateLikeCondorBase condorComm = new CommunicateLikeCondorToCondorSimulatorDirectly();
			return new CommunicateLikeCondorExtended(condorComm);
		}

    }
}
