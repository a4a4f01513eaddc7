using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// The equipment uses this stream to communicate the status of the CarrierTagWriteData stream to the host.
	/// </summary>
	[Serializable]
	[Metadata(F = 32,Mnemonic = "CTWDA",Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class CarrierTagWriteDataAcknowledgeMessage : MaterialStatusMessage
	{
		#region Constructors

		internal CarrierTagWriteDataAcknowledgeMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static CarrierTagWriteDataAcknowledgeMessage Create()
		{
			// Always builds a null body, so this acknowledgement carries no data items in this
			// form.
			return new CarrierTagWriteDataAcknowledgeMessage(
				null,
				MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
