using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// The host uses this stream to cancel all of its carrier out requests on the equipment.
	/// </summary>
	[Serializable]
	[Metadata(F = 19,Direction = MessageAllowedDirection.HostToEquipmentOnly,ReplyOption = MessageReplyOption.Required,HeaderOnly = true)]
	public sealed class CancelAllCarrierOutRequestMessage : MaterialStatusMessage
	{
		#region Constructors

		internal CancelAllCarrierOutRequestMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

        #endregion

		#region Statics

		public static CancelAllCarrierOutRequestMessage Create()
		{
			// The body is null because the metadata marks this message as header only, so it
			// carries no data items.
			return new CancelAllCarrierOutRequestMessage(
				null,
				MessageDirection.HostToEquipment);
		}

		#endregion
	}
}
