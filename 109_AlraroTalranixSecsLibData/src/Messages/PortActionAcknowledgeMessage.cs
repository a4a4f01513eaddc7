using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Port action acknowledge is used by the equipment to reply to a port action request.
	/// </summary>
	[Serializable]
	[Metadata(F = 26,Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class PortActionAcknowledgeMessage : MaterialStatusMessage
	{
		#region Constructors

		internal PortActionAcknowledgeMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static PortActionAcknowledgeMessage Create()
		{
			// Always builds a null body, so this acknowledgement carries no data items in this
			// form.
			return new PortActionAcknowledgeMessage(
				null,
				MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
