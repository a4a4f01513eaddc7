/*
 * Carries a time as one ASCII item in a request that needs a reply and is allowed only from host
 * to equipment. Create stores the ASCII item as given and picks the direction from the host
 * setting. Time turns the text back into a DateTime only when it is read.
 */
using System;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Common.Properties;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    [Metadata(F = 0x1F, Mnemonic = "DTS"  , Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class DateTimeSetRequestMessage : EquipmentControlAndDiagnosticsMessage
    {
        #region Constructor

        internal DateTimeSetRequestMessage(Item item, MessageDirection direction)
            : base(item, direction)
        { }

        #endregion
        #region Performance Assertions

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        #endregion
        #region Factory Method

        public static DateTimeSetRequestMessage Create(AsciiItem time)
        {
            return new DateTimeSetRequestMessage(time, (Settings.Default.IsHost) ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        #endregion
        #region Message Body Data Properties

        /// <summary>
        /// Each get parses the stored ASCII value again through Converter.StringToTime, so repeated
        /// reads parse repeatedly and no parsed value is kept on the message.
        /// </summary>
        public DateTime Time
        {
            get { return Converter.StringToTime(((AsciiItem)Item).Value); }
        }

        #endregion
    }
}
