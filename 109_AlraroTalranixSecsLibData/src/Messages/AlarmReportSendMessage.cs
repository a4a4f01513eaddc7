/*
 * Builds and reads the alarm report message, whose body is a three-element list: an alarm code
 * byte, the alarm ID and the alarm text. The four Create overloads share one recipe. Each casts
 * the alarm's category to a byte and ORs in 0x80 when the alarm is reported as set. It then wraps
 * that code, the alarm's ALID item and an ASCII text in a list whose format comes from
 * Settings.Default.LFormatList. The overloads differ only in where the set flag and the text come
 * from. The read-only properties index the same list positions that the factories fill.
 */
using System;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Alarm report send enables the equipment to notify the host of the occurrence of an alarm on the equipment.
	/// </summary>
	[Serializable]
	[Metadata(F = 1,Mnemonic = "ARS",ReplyOption = MessageReplyOption.Required,Direction = MessageAllowedDirection.EquipmentToHostOnly,HeaderOnly = false)]
	public sealed class AlarmReportSendMessage : AlarmMessage
	{
		#region Constructors

		internal AlarmReportSendMessage(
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

		#region Statics

		public static AlarmReportSendMessage Create(
			Alarm alarm)
		{
            // Example: a category of 5 gives 0x05 while the alarm is clear, and 0x85 (133) once
            // bit 7 is ORed in for a set alarm.
            byte alcd = (byte)alarm.Category;

            if (alarm.AlarmSet)
            {
                alcd |= 0x80;
            }

            BinaryItem Alcd = new BinaryItem(alcd);
            UInt4Item Alid = alarm.AlId;
			AsciiItem Altx = new AsciiItem(alarm.Description);

			// The direction follows Settings.Default.IsHost: HostToEquipment when running as host,
			// otherwise EquipmentToHost.
			return new AlarmReportSendMessage(
				new ListItem(Settings.Default.LFormatList,Alcd,Alid,Altx),
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public static AlarmReportSendMessage Create(
            Alarm alarm,
            bool set)
        {
            byte alcd = (byte)alarm.Category;

            // The explicit argument takes the place of alarm.AlarmSet, so a clear report can be
            // sent for an alarm whose object still reads as set.
            if (set)
            {
                alcd |= 0x80;
            }

            BinaryItem Alcd = new BinaryItem(alcd);
            UInt4Item Alid = alarm.AlId;
            AsciiItem Altx = new AsciiItem(alarm.Description);
       
			return new AlarmReportSendMessage(
                new ListItem(Settings.Default.LFormatList, Alcd, Alid, Altx),
                Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public static AlarmReportSendMessage Create(
            Alarm alarm,
            string customDescription)
        {
            byte alcd = (byte)alarm.Category;

            if (alarm.AlarmSet)
            {
                alcd |= 0x80;
            }

            BinaryItem Alcd = new BinaryItem(alcd);
            UInt4Item Alid = alarm.AlId;
            // The caller's text replaces alarm.Description, while the set bit still comes from the
            // alarm itself.
            AsciiItem Altx = new AsciiItem(customDescription);

			return new AlarmReportSendMessage(
                new ListItem(Settings.Default.LFormatList, Alcd, Alid, Altx),
                Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public static AlarmReportSendMessage Create(
            Alarm alarm,
            string customDescription,
            bool set)
        {
            byte alcd = (byte)alarm.Category;

            if (set)
            {
                alcd |= 0x80;
            }

            BinaryItem Alcd = new BinaryItem(alcd);
            UInt4Item Alid = alarm.AlId;
            AsciiItem Altx = new AsciiItem(customDescription);

			return new AlarmReportSendMessage(
				new ListItem(Settings.Default.LFormatList,Alcd,Alid,Altx),
				Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

		#endregion

		#region Properties

		/// <summary>
		/// Reads index 0 of the body list, in the order the Create overloads build it; the cast
		/// throws InvalidCastException if the body holds another item type there.
		/// </summary>
		public BinaryItem Alcd
		{
			get { return (BinaryItem)((ListItem)Item).Items[0]; }
		}

		public IntegerItem Alid
		{
			get { return (IntegerItem)((ListItem)Item).Items[1]; }
		}

		public AsciiItem Altx
		{
			get { return (AsciiItem)((ListItem)Item).Items[2]; }
		}

		#endregion
	}
}
