/*
 * Picks the parallel-port driver implementation, either from an explicit option or from the
 * running OS. The Automatic option and any unrecognised enum value are both routed to the OS
 * check.
 */
using System;
using WELRORA.CondorCommunicationShared;
using WELRORA.NibbleBasedPortIo.Port95NT;
using System.Diagnostics;
using WELRORA.NibbleBasedPortIo.TVicPort;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorCommunication
{
	internal static class CommunicationFactorySupport
	{
		private static IBasicPortIO GetPortIOFromOS()
		{
			// Any 64-bit OS gets TVicPort, whatever its version.
			if(Utils.Is64BitOS())
			{
				return new TVicPort();
			}

            Version osVersion = Environment.OSVersion.Version;
            
            // Only Major and Minor are tested. On 32-bit, 6.0 gives TVicPort and 6.1 gives
            // Port95NT, while 5.1 falls through to Port95NT. Version 10.0 also gives TVicPort
            // because its Minor is 0.
            if (osVersion.Major >= 6)   // Windows VISTA or Windows 7
            {
                if (osVersion.Minor < 1)    // just VISTA
                {
                    return new TVicPort();
                }
                 
                // major = 6 and minor = 1  >=  Windows 7
                Trace.WriteLine("Not yet tested with Windows 7");
                return new Port95NT();
            }

            // in any other case (I expect XP to get here) we use this driver
            return new Port95NT();
		}

		public static IBasicPortIO GetPortIO(EnCondorCommunicationOptions portIODriverOptions)
		{
			switch (portIODriverOptions)
			{
				case EnCondorCommunicationOptions.Port95NT:
					return new Port95NT();

				case EnCondorCommunicationOptions.TVicPort:
					return new TVicPort();

				case EnCondorCommunicationOptions.Automatic:
				// The default case sends unexpected values to OS detection instead of throwing.
				default:
					return GetPortIOFromOS();
			}
		}
	}
}
