/*
 * Defines exceptions that carry an ErrorMsgExtended for display, plus two subclasses built from a
 * plain message.
 */
using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib {
	[ComVisible(false)]
	public class ExceptionForUI : ApplicationException
	{
		public ErrorMsgExtended ErrorMsg;

		/// <summary>
		/// Leaves ErrorMsg null, unlike the other constructors, so handlers reading ErrorMsg must
		/// allow for that.
		/// </summary>
		public ExceptionForUI()
			: base()
		{
		}
		public ExceptionForUI(string msg)
			: base(msg)
		{
			ErrorMsg = new ErrorMsgExtended { ErrorString = msg };
		}

		/// <summary>
		/// The base message is errorMsg.ToString(), so it includes timestamp, thread and error
		/// code, not just ErrorString.
		/// </summary>
		public ExceptionForUI(ErrorMsgExtended errorMsg)
			: base(errorMsg.ToString())
		{
			ErrorMsg = errorMsg;
		}
	}

	[ComVisible(false)]
	public class CheckSumException : ExceptionForUI
	{
		public CheckSumException(string msg)
			: base(msg)
		{
		}
	}

	[ComVisible(false)]
	public class EpromNotProgrammedException : ExceptionForUI {
		public EpromNotProgrammedException(string msg)
			: base(msg)
		{
		}
	}
}
