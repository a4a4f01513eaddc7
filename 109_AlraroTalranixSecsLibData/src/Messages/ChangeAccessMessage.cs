using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// The host uses this stream to change the access mode of materials in storage on the equipment.
	/// </summary>
	[Serializable]
	[Metadata(F = 27,Direction = MessageAllowedDirection.HostToEquipmentOnly,ReplyOption = MessageReplyOption.Required)]
	public sealed class ChangeAccessMessage : MaterialStatusMessage
	{
		#region Constructors

		internal ChangeAccessMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static ChangeAccessMessage Create(
			ListItem item)
		{
			// The list is passed through unchecked, and direction is always host-to-equipment.
			return new ChangeAccessMessage(
				item,
				MessageDirection.HostToEquipment);
		}

		#endregion
	}
}
