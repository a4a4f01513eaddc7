using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Alarm report acknowledge enables the host to acknowledge the reception of an AlarmReportSendMessage from the
	/// equipment.
	/// </summary>
	[Serializable]
	[Metadata(F = 2,Mnemonic = "ARA",Direction = MessageAllowedDirection.HostToEquipmentOnly,HeaderOnly = false)]
	public sealed class AlarmReportAcknowledgeMessage : AlarmMessage
	{
		#region Constructors

		internal AlarmReportAcknowledgeMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Overrides

		protected override void PerformAssertion()
		{
			base.PerformAssertion();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Acknowledge code [binary].
		/// </summary>
		public BinaryItem Ackc5
		{
			// The whole body is the acknowledge code and not a list element. The cast throws if
			// the body is any other item type.
			get { return (BinaryItem)Item; }
		}

		#endregion

		#region Statics

		public static AlarmReportAcknowledgeMessage Create(
			BinaryItem ackCode)
		{
			// Direction comes from the IsHost setting rather than being fixed.
			return new AlarmReportAcknowledgeMessage(
				ackCode,
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
