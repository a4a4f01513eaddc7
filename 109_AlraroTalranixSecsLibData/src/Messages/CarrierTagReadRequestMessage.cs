using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// The host uses this stream to request the equipment to perform a read of the ID contents of a carrier.
	/// </summary>
	[Serializable]
	[Metadata(F = 29,Direction = MessageAllowedDirection.HostToEquipmentOnly,ReplyOption = MessageReplyOption.Required)]
	public sealed class CarrierTagReadRequestMessage : MaterialStatusMessage
	{
		#region Constructors

		internal CarrierTagReadRequestMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static CarrierTagReadRequestMessage Create(
			ListItem item)
		{
			// The list is passed through unchecked, and direction is always host-to-equipment.
			return new CarrierTagReadRequestMessage(
				item,
				MessageDirection.HostToEquipment);
		}

		#endregion
	}
}
