/*
 * Carries the equipment's reply to an enable-alarm request; the body is a single binary
 * acknowledge code with no surrounding list, and Ackc5 returns that body directly.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Enable alarm acknowledge enables the equipment to acknowledge a change request of enabled alarms received from the
	/// host.
	/// </summary>
	[Serializable]
	[Metadata(F = 4,Mnemonic = "EAA",Direction = MessageAllowedDirection.EquipmentToHostOnly,HeaderOnly = false)]
	public sealed class EnableAlarmAcknowledgeMessage : AlarmMessage
	{
		#region Constructors

		internal EnableAlarmAcknowledgeMessage(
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
			get { return (BinaryItem)Item; }
		}

		#endregion

		#region Statics

		/// <summary>
		/// Maps acceptance to the code: true gives 0 and false gives 1. The direction follows
		/// Settings.Default.IsHost, as in the other overload.
		/// </summary>
		public static EnableAlarmAcknowledgeMessage Create(
			bool accept)
		{
			return new EnableAlarmAcknowledgeMessage(
				new BinaryItem(accept ? (byte)0 : (byte)1),
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		/// <summary>
		/// Passes a caller-chosen code through unchanged, for values other than 0 and 1.
		/// </summary>
		public static EnableAlarmAcknowledgeMessage Create(
			BinaryItem ackc5)
		{
			return new EnableAlarmAcknowledgeMessage(
				ackc5,
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
