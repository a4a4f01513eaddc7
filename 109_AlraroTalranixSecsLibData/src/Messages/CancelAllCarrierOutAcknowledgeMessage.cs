using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// The equipment uses this stream to communicate the status of the CancelAllCarrierOutRequest stream to the host.
	/// </summary>
	[Serializable]
	[Metadata(F = 20,Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class CancelAllCarrierOutAcknowledgeMessage : MaterialStatusMessage
	{
		#region Constructors

		internal CancelAllCarrierOutAcknowledgeMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static CancelAllCarrierOutAcknowledgeMessage Create()
		{
			// Always sends a null body, so this acknowledgement carries no data items in this
			// form.
			return new CancelAllCarrierOutAcknowledgeMessage(
				null,
				MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
