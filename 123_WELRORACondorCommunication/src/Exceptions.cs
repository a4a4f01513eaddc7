using System;
using System.Linq;
using System.Runtime.InteropServices;
using WELRORA.UtilsManaged;
using WELRORA.Lib;

using PathType = System.UInt32;

namespace WELRORA.CondorCommunication
{
	/// <summary>
	/// Exception, reason is P9538
	/// </summary>
	public class RetryAdvisedToClarionException : ApplicationException
	{
		/// <summary>
		/// Carries no message or inner exception, so callers can tell it apart only by its type.
		/// </summary>
		public RetryAdvisedToClarionException() : base()
		{
		}
	}
// -----------------------------------------------------------------------------------------
	/// <summary>
	/// The type CondorDisconnectedException is meant to denote ac2 being of from tcp/ip or CAN
	/// </summary>
	public class CondorDisconnectedException : ExceptionForUI
	{
		/// <summary>
		/// The message is passed unchanged to ExceptionForUI.
		/// </summary>
		public CondorDisconnectedException(String msg) : base(msg) { }
	}

	/// <summary>
	/// Communication status in sense of Condor: could be checksum or timeout -> something went wrong (but OK can be true!)
	/// </summary>
	public class CommunicationStatusException : ExceptionForUI
	{
		/// <summary>
		/// Constructor without a UIString icomponent (the message)
		/// </summary>
		/// <param name="msg"></param>
		public CommunicationStatusException(String msg) : base(msg) { }
	}

	/// <summary>
	/// Connection-Handshake not successful, an exception in the context of the software using this dll (P4637)
	/// </summary>
	[ComVisible(false)]
	public class CondorHandshakeTimeoutException : ExceptionForUI
	{
		/// <summary>
		/// Constructor without a UIString icomponent (the message)
		/// </summary>
		/// <param name="msg"></param>
		public CondorHandshakeTimeoutException(String msg) : base(msg) { }
	}
}
