using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// The equipment uses this stream to communicate the data read from a carrier ID tag in response to a carrier tag
	/// read request message.
	/// </summary>
	[Serializable]
	[Metadata(F = 30,Mnemonic = "CTRD",Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class CarrierTagReadDataMessage : MaterialStatusMessage
	{
		#region Constructors

		internal CarrierTagReadDataMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static CarrierTagReadDataMessage Create()
		{
			// Always builds a null body, so no tag data is carried in this form.
			return new CarrierTagReadDataMessage(
				null,
				MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
