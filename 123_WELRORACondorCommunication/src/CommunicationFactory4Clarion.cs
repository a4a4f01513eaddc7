using System.Diagnostics;
using WELRORA.CondorCommunicationShared;
using WELRORA.CondorSimulator;
using WELRORA.UtilsManaged;
using System;

namespace WELRORA.CondorCommunication
{
    /// This class and the code related to it are destined for Clarion code only	
	public static class CommunicationFactory4Clarion
	{
        /// <summary>
        /// With the simulator setting on, this never returns null: USB, then parallel port, then
        /// the simulator.
        /// </summary>
        public static ICommunicateLikeCondorForClarion GetCondorCommunicationChannel(ulong portAddress, EnCondorCommunicationOptions portIODriverOptions, string logicalName)
        {
	        Trace.WriteLine("fallbackToSimulator = " + Settings.Default.fallbackToSimulator);
	        if(Settings.Default.fallbackToSimulator)
            {
		        try
		        {
			        //we try to use usb only if we want to handle the simulator (if we use the simulator we don't go into the code as it is now!!!)
			        ICommunicateLikeCondorForClarion toReturn = GetCondorCommunicationChannelUsingUsb();
			        if (toReturn != null && toReturn.Ok())
			        {
				        return toReturn;
			        }
		        }
		        catch (NoUsbToDigitalIOConverterException e)
		        {
			        Trace.WriteLine(Utils.DescribeExpectedException(e));
		        }
		        catch (CondorDisconnectedException e)
		        {
			        Trace.WriteLine(Utils.DescribeExpectedException(e));
		        }

		        try
		        {
			        Trace.WriteLine("Calling GetCondorCommunicationChannelUsingPCPrinterPort");
			        ICommunicateLikeCondorForClarion toReturn = GetCondorCommunicationChannelUsingPCPrinterPort(portAddress, portIODriverOptions, logicalName);
			        // A parallel-port channel is returned only if it reports Ok; otherwise the
			        // simulator is used.
			        if (toReturn.Ok())
			        {
				        return toReturn;
			        }

			        Trace.WriteLine(Environment.NewLine + "Calling GetCondorCommunicationChannelToSimulator!" + Environment.NewLine);
			        return GetCondorCommunicationChannelToSimulator();
		        }
		        catch (System.DllNotFoundException e)
		        {
			        Trace.WriteLine(Utils.DescribeExpectedException(e));
			        Trace.WriteLine("We get here on a system without installed driver (such as a virtual machine)");
		        }

		        // this is the worst option, basically in case the user didn't have everything 
		        // we still tried to take him further along till calling GetCondorCommunicationChannelToSimulator
		        Trace.WriteLine(Environment.NewLine + "Calling GetCondorCommunicationChannelToSimulator!" + Environment.NewLine);
		        return GetCondorCommunicationChannelToSimulator();
            }
	        else	// here we take the normal traffic
            {
		        // Without the simulator setting, the USB channel is returned unchecked, even if it
		        // does not report Ok.
		        try
		        {
					return GetCondorCommunicationChannelUsingUsb();
		        }
		        catch (NoUsbToDigitalIOConverterException e)
		        {
			        Trace.WriteLine(Utils.DescribeExpectedException(e));
		        }

		        Trace.WriteLine("Calling GetCondorCommunicationChannelUsingPCPrinterPort");
		        // Also returned unchecked, so the caller must test Ok itself.
		        return GetCondorCommunicationChannelUsingPCPrinterPort(portAddress, portIODriverOptions, logicalName);
            }
        }

		public static ICommunicateLikeCondorForClarion GetCondorCommunicationChannelUsingPCPrinterPort(ulong portAddress, EnCondorCommunicationOptions portIODriverOptions, string logicalName)
		{
			// The legacy variant checks transmission of command parameters, unlike the extended
			// factory.
			const bool checkTxOfCmdParameters = true;

			IBasicPortIO portIo = CommunicationFactorySupport.GetPortIO(portIODriverOptions);
			// No connection check is made here; the channel is returned whether or not the device
			// answers.
			return new CommunicateLikeCondorBaseOverParallelPort(portAddress, portIo, checkTxOfCmdParameters);
		}

		public static ICommunicateLikeCondorForClarion GetCondorCommunicationChannelUsingUsb()
		{
			return new CommunicateLikeCondorBaseOverUsbExtender("vid_04d8", "pid_ff13", "\\MCHP_EP1", "INT");
		}

		/// <summary>
		/// Backup, used for testing
		/// </summary>
		public static ICommunicateLikeCondorForClarion GetCondorCommunicationChannelToSimulator()
		{
			return new CommunicateLikeCondorToCondorSimulatorDirectly();
		}
		
	}
}
