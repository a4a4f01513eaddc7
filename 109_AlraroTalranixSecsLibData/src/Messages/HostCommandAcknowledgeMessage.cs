/*
 * Builds and reads the acknowledge for a host command: a list whose first element is the overall
 * acknowledge code and whose second element is a list of name/code pairs. Both Create overloads
 * always add that second list, empty when no parameters are given, so Parameters can index it
 * without a length check.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Host command acknowledge is used to communicate the status of a previously sent HostCommandSendMessage.
	/// </summary>
	[Serializable]
	[Metadata(F = 42,Mnemonic = "HCA",Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class HostCommandAcknowledgeMessage : EquipmentControlAndDiagnosticsMessage
	{
		#region Constructors

		internal HostCommandAcknowledgeMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Properties

		public BinaryItem Hcack
		{
			get { return (BinaryItem)((ListItem)Item).Items[0]; }
		}

		public IDictionary<string,byte> Parameters
		{
			get
			{
				Dictionary<string,byte> param = new Dictionary<string,byte>();

				// Each pair becomes a dictionary entry keyed by the first element's text; a
				// repeated name makes Dictionary.Add throw ArgumentException.
				foreach(ListItem item in (ListItem)((ListItem)Item).Items[1])
					param.Add(item.Items[0].ToString(),((BinaryItem)((ListItem)item).Items[1]).Value);

				return param;
			}
		}

		#endregion

		#region Statics

		public static HostCommandAcknowledgeMessage Create(
			BinaryItem hcack)
		{
			ListItem item = new ListItem();

			item.AddItem(hcack);
			item.AddItem(new ListItem());

			return new HostCommandAcknowledgeMessage(
				item,
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		public static HostCommandAcknowledgeMessage Create(
			BinaryItem hcack,
			IEnumerable<IEnumerable<IDictionary<INumericItem,BinaryItem>>> param)
		{
			ListItem item = new ListItem();

			item.AddItem(hcack);

			ListItem list = new ListItem();

			// Flattens all three nesting levels into one list in enumeration order, so the
			// grouping of the input is not kept; a null param throws NullReferenceException at
			// this foreach.
			foreach(IEnumerable<IDictionary<INumericItem,BinaryItem>> @enum in param)
			{
				foreach(IDictionary<INumericItem,BinaryItem> dictionary in @enum)
				{
					foreach(KeyValuePair<INumericItem,BinaryItem> pair in dictionary)
					{
						ListItem inlist = new ListItem();

						// The key is cast to Item, so an INumericItem that is not an Item throws
						// InvalidCastException.
						inlist.AddItem((Item)pair.Key);
						inlist.AddItem(pair.Value);

						list.AddItem(inlist);
					}
				}
			}

			item.AddItem(list);

			return new HostCommandAcknowledgeMessage(
				item,
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		#endregion
	}
}
