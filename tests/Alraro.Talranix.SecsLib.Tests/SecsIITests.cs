using System.Linq;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Xunit;

namespace Alraro.Talranix.SecsLib.Tests
{
    public class SecsIITests
    {
        [Fact]
        public void Items_encode_to_SecsII_bytes_and_decode_back()
        {
            var list = new ListItem(
                new AsciiItem("AB"),
                new BinaryItem(0x84),
                new UInt4Item(258),
                new Int2Item(-2),
                new Float8Item(1.5),
                new BooleanItem(true),
                new ListItem());

            byte[] bytes = list.ToBinary();

            Assert.Equal(new byte[] { 0x01, 7, 0x41, 2, (byte)'A', (byte)'B', 0x21, 1, 0x84, 0xB1, 4, 0, 0, 1, 2, 0x69, 2, 0xFF, 0xFE }, bytes.Take(19));
            var parsed = (ListItem)Item.Parse(bytes);
            Assert.Equal(bytes, parsed.ToBinary());
            Assert.Equal("AB", ((AsciiItem)parsed[0]).Value);
            Assert.Equal(258u, (uint)parsed[2]);
            Assert.Equal(-2, (short)parsed[3]);
            Assert.Equal(1.5, (double)parsed[4]);
            Assert.True((bool)parsed[5]);
            Assert.Equal(0, parsed[6].Length);
        }

        [Fact]
        public void Messages_encode_to_bytes_and_parse_back_to_their_types()
        {
            var s2f41 = HostCommandSendMessage.Create(new ListItem(
                new AsciiItem("PP-SELECT"),
                new ListItem(new Item[] { new ListItem(new AsciiItem("PPID"), new AsciiItem("RECIPE1")) })));

            var parsedCommand = (HostCommandSendMessage)Message.Parse(2, 41, s2f41.Item.ToBinary(), MessageDirection.HostToEquipment);

            Assert.Equal("PP-SELECT", ((AsciiItem)parsedCommand.Rcmd).Value);
            Assert.Equal("RECIPE1", ((AsciiItem)parsedCommand.GetParameter("PPID")).Value);

            var s5f1 = AlarmReportSendMessage.Create(new Alarm(7, "Door open") { Category = AlarmType.EquipmentSafety }, true);

            var parsedAlarm = (AlarmReportSendMessage)Message.Parse(5, 1, s5f1.Item.ToBinary(), MessageDirection.EquipmentToHost);

            Assert.Equal(new byte[] { 0x82 }, parsedAlarm.Alcd.Data);
            Assert.Equal(7u, (uint)parsedAlarm.Alid);
            Assert.Equal("Door open", parsedAlarm.Altx.Value);
        }

        [Fact]
        public void Malformed_messages_are_refused()
        {
            // Truncated: an ASCII item announcing 5 bytes that carries 2.
            Assert.Throws<ItemParsingException>(() => Item.Parse(new byte[] { 0x41, 5, (byte)'A', (byte)'B' }));
            // A header-only message (S1F1) that carries an item.
            Assert.Throws<MessageParsingException>(() => Message.Parse(1, 1, new AsciiItem("X").ToBinary(), MessageDirection.HostToEquipment));
            // A host-only message (S2F41) coming from the equipment.
            var body = new ListItem(new AsciiItem("START"), new ListItem()).ToBinary();
            Assert.Throws<MessageParsingException>(() => Message.Parse(2, 41, body, MessageDirection.EquipmentToHost));
        }
    }
}
