using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// The equipment uses this stream to communicate the status of the ChangeAccess stream to the host.
	/// </summary>
	[Serializable]
	[Metadata(F = 28,Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class ChangeAccessAcknowledgeMessage : MaterialStatusMessage
	{
		#region Constructors

		internal ChangeAccessAcknowledgeMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Statics

		public static ChangeAccessAcknowledgeMessage Create()
		{
			// Always builds a null body, so this acknowledgement carries no data items in this
			// form.
			return new ChangeAccessAcknowledgeMessage(
				null,
				MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
