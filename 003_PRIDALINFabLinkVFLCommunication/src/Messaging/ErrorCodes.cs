using System;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
	/// <summary>
	/// Collection of predefined error codes.
	/// </summary>
	internal static class ErrorCodes
	{
		#region public constant fields

		/// <summary>
		/// Error code identifying an user error / exception.
		/// </summary>
		public const UInt32 UserError = 0;

		/// <summary>
		/// Error code identifying the request as not implemented.
		/// </summary>
		public const UInt32 NotImplemented = 1;
		#endregion //public constant fields
	}
}
