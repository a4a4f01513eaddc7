using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Carrier action acknowledge is used to communicate the status of the receipt of a carrier.
	/// </summary>
	[Serializable]
	[Metadata(F = 18,Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class CarrierActionAcknowledgeMessage : MaterialStatusMessage
	{
		#region Constructors

		internal CarrierActionAcknowledgeMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static CarrierActionAcknowledgeMessage Create(
			Item item)
		{
			// Any item type is accepted as the body, and direction is always equipment-to-host.
			return new CarrierActionAcknowledgeMessage(
				item,
				MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
