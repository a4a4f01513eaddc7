/*
 * Exception that only passes its message to ExceptionForUI; internal and hidden from COM.
 */
using System.Runtime.InteropServices;
using WELRORA.Lib;

namespace WELRORA.CondorCommunication
{
	[ComVisible(false)]
	internal class CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo : ExceptionForUI
	{
		public CondorHandshakeTimeoutExceptionThrownByNibbleBasedPortIo(string msg) : base(msg)
		{}
	}
}
