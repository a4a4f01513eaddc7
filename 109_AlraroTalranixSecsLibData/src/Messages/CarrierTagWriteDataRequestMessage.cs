using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// The host uses this stream to request the equipment to perform a write of the ID contents of a carrier.
	/// </summary>
	[Serializable]
	[Metadata(F = 31,Mnemonic = "CTWDR",Direction = MessageAllowedDirection.HostToEquipmentOnly,ReplyOption = MessageReplyOption.Required)]
	public sealed class CarrierTagWriteDataRequestMessage : MaterialStatusMessage
	{
		#region Constructors

		internal CarrierTagWriteDataRequestMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static CarrierTagWriteDataRequestMessage Create(
			ListItem item)
		{
			// The list is passed through unchecked, and direction is always host-to-equipment.
			return new CarrierTagWriteDataRequestMessage(
				item,
				MessageDirection.HostToEquipment);
		}

		#endregion
	}
}
