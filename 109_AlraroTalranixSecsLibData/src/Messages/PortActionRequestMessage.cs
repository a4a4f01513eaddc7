using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Port action request is used by the host to change the access mode of a specific port.
	/// </summary>
	[Serializable]
	[Metadata(F = 25,Direction = MessageAllowedDirection.HostToEquipmentOnly,ReplyOption = MessageReplyOption.Required)]
	public sealed class PortActionRequestMessage : MaterialStatusMessage
	{
		#region Constructors

		internal PortActionRequestMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static PortActionRequestMessage Create(
			ListItem item)
		{
			// The list is passed through unchecked, and direction is always host-to-equipment.
			return new PortActionRequestMessage(
				item,
				MessageDirection.HostToEquipment);
		}

		#endregion
	}
}
