/*
 * Builds and reads the host's remote command message. The body is a list holding the command item
 * at index 0 and, at index 1, a list of parameter pairs, each a two-element list of name and
 * value. Parameters turns every pair into a dictionary entry. GetParameter instead scans the pairs
 * for one name and stops at the first match.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
    /// Host command send is used to request that the equipment perform an action.
	/// </summary>
	[Serializable]
	[Metadata(F = 41,Mnemonic = "HCS",Direction = MessageAllowedDirection.HostToEquipmentOnly,ReplyOption = MessageReplyOption.Required)]
	public sealed class HostCommandSendMessage : EquipmentControlAndDiagnosticsMessage
	{
		#region Constructors

		internal HostCommandSendMessage(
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

		public INumericOrAsciiItem Rcmd
		{
			get { return (INumericOrAsciiItem)((ListItem)Item).Items[0]; }
		}

		public IDictionary<string,Item> Parameters
		{
			get
			{
				Dictionary<string,Item> param = new Dictionary<string,Item>();

				// Keys use the name item's Value converted to text; a duplicate name makes
				// Dictionary.Add throw.
				foreach(ListItem item in (ListItem)((ListItem)Item).Items[1])
					param.Add(item.Items[0].Value.ToString(),item.Items[1]);

				return param;
			}
		}

		#endregion

		#region Statics

		public static HostCommandSendMessage Create(
			ListItem item)
		{
			return new HostCommandSendMessage(
				item,
				MessageDirection.HostToEquipment);
		}

		/// <summary>
		/// Here the body is a list of the command item followed by an empty parameter list.
		/// </summary>
		public static HostCommandSendMessage Create(
			INumericOrAsciiItem item)
		{
			ListItem body = new ListItem();
			body.AddItem((Item)item);
			body.AddItem(new ListItem());

			return new HostCommandSendMessage(
				body,
				MessageDirection.HostToEquipment);
		}

		/// <summary>
		/// Nested input is flattened into one pair list in enumeration order, and each dictionary
		/// entry becomes one name/value pair.
		/// </summary>
		public static HostCommandSendMessage Create(
			INumericOrAsciiItem rcmd,
			IEnumerable<IEnumerable<IDictionary<INumericItem,Item>>> param)
		{
			ListItem item = new ListItem();

			item.AddItem((Item)rcmd);

			ListItem list = new ListItem();

			foreach(IEnumerable<IDictionary<INumericItem,Item>> @enum in param)
			{
				foreach(IDictionary<INumericItem,Item> dictionary in @enum)
				{
					foreach(KeyValuePair<INumericItem,Item> pair in dictionary)
					{
						ListItem inlist = new ListItem();

						inlist.AddItem((Item)pair.Key);
						inlist.AddItem(pair.Value);

						list.AddItem(inlist);
					}
				}
			}

			item.AddItem(list);

			// The two overloads above fix HostToEquipment, but this one takes its direction from
			// Settings.Default.IsHost.
			return new HostCommandSendMessage(
				item,
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		#endregion

		public Item GetParameter(string name)
		{
			foreach(ListItem item in ((ListItem)((ListItem)Item).Items[1]).Items)
			{
				// Compares with ==, so the match is ordinal and case-sensitive, and a name item
				// that is not an AsciiItem makes the cast throw. The method returns null when no
				// pair matches.
				if(((AsciiItem)item.Items[0]).Value == name)
					return item.Items[1];
			}

			return null;
		}
	}
}
