/*
 * Wraps a carrier action request in a message body sent from host to equipment, and parses that
 * body back into a CarrierActionRequest object.
 */
using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Carrier action request is used to provide detailed information of a particular carrier.
	/// </summary>
	[Serializable]
	[Metadata(F = 17,ReplyOption = MessageReplyOption.Required)]
	public sealed class CarrierActionRequestMessage : MaterialStatusMessage
	{
		#region Constructors

		internal CarrierActionRequestMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Properties

		public CarrierActionRequest CarrierActionRequestObj { get; private set; }

        #endregion

		#region Overrides

		/// <summary>
		/// Rebuilds CarrierActionRequestObj from the current body, so the property stays null until
		/// this assertion step runs.
		/// </summary>
		protected override void PerformAssertion()
		{
			CarrierActionRequestObj = CarrierActionRequest.Create(Item);
		}

		#endregion

		#region Statics

		public static CarrierActionRequestMessage Create(
			CarrierActionRequest req)
		{
			return new CarrierActionRequestMessage(
				req.GetItem(),
				MessageDirection.HostToEquipment);
		}

		/// <summary>
		/// Takes an already built list as the body, while the overload above asks the request
		/// object for its item.
		/// </summary>
		public static CarrierActionRequestMessage Create(
			ListItem item)
		{
			return new CarrierActionRequestMessage(
				item,
				MessageDirection.HostToEquipment);
		}

		#endregion
	}
}
