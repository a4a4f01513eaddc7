using System;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
	/// <summary>
	/// Collection of constants to
	/// define the content of a message root element.
	/// </summary>
	internal static class CommunicationType
	{
		#region public constant fields

		/// <summary>
		/// Element content describes a event message.
		/// </summary>
		public const String Event = "Event";
		
		/// <summary>
		/// Element content describes a request message.
		/// </summary>
		public const String Request = "Request";
		
		/// <summary>
		/// Element content describes a reply message.
		/// </summary>
		public const String Reply = "Reply";
		
		/// <summary>
		/// Element content describes a reply error message.
		/// </summary>
		public const String ReplyError = "ReplyError";

		#endregion //public constant fields
	}
}
