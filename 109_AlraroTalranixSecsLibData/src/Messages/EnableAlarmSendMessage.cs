/*
 * Builds the host's request to enable or disable an alarm as a two-element list of an enable byte
 * and an alarm ID, which Aled and Alid read back by position.
 */
using System;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Enable alarm send enables the host to change which alarms are enabled and thus will reach the host.
	/// </summary>
	[Serializable]
	[Metadata(F = 3,Mnemonic = "EAS",Direction = MessageAllowedDirection.HostToEquipmentOnly,HeaderOnly = false)]
	public sealed class EnableAlarmSendMessage : AlarmMessage
	{
		#region Constructors

		internal EnableAlarmSendMessage(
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

		public BinaryItem Aled
		{
			get { return (BinaryItem)((ListItem)Item).Items[0]; }
		}

		public IntegerItem Alid
		{
			get { return (IntegerItem)((ListItem)Item).Items[1]; }
		}

		#endregion

		#region Statics

		/// <summary>
		/// Accepts a prepared body as it is and always marks it host to equipment; its element
		/// order must match indexes 0 and 1 used by the properties.
		/// </summary>
		public static EnableAlarmSendMessage Create(
			ListItem item)
		{
			return new EnableAlarmSendMessage(
				item,
				MessageDirection.HostToEquipment);
		}

		/// <summary>
		/// Here the direction depends on Settings.Default.IsHost instead of being fixed.
		/// </summary>
		public static EnableAlarmSendMessage Create(
			BinaryItem aled,
			IntegerItem alid)
		{
			return new EnableAlarmSendMessage(
				new ListItem(aled,alid),
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
