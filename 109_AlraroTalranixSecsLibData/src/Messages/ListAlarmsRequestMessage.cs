/*
 * Holds the host's list alarms request, whose body is a flat list of alarm IDs; Alid enumerates
 * them, and the second Create builds the list from any sequence of IDs.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// List alarms request allows for all of the host-enabled alarms currently set on the equipment to be reported.
	/// </summary>
	[Serializable]
	[Metadata(F = 5,Mnemonic = "LAR",Direction = MessageAllowedDirection.HostToEquipmentOnly,HeaderOnly = false)]
	public sealed class ListAlarmsRequestMessage : AlarmMessage
	{
		#region Constructors

		internal ListAlarmsRequestMessage(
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

		public IEnumerable<INumericItem> Alid
		{
			get
			{
				// An empty list yields one null element rather than no elements, so callers see a
				// single null when the request names no alarms.
				if(((ListItem)Item).Length == 0)
					yield return null;
				else
					foreach(Item alid in ((ListItem)Item).Items)
						yield return (INumericItem)alid;
			}
		}

		#endregion

		#region Statics

		public static ListAlarmsRequestMessage Create(
			Item item)
		{
			return new ListAlarmsRequestMessage(
				item,
				MessageDirection.HostToEquipment);
		}

		public static ListAlarmsRequestMessage Create(
			IEnumerable<INumericItem> alids)
		{
			// IDs are added in the given order, and an empty sequence produces an empty list body.
			ListItem item = new ListItem();

			foreach(INumericItem alid in alids)
				item.Items.Add((Item)alid);

			return new ListAlarmsRequestMessage(
				item,
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
