/*
 * Checks SECS-II item encoding and decoding, value equality of items, message parsing and message
 * factories, timespan conversion and loading of the communication settings file. Several message
 * factories read the direction from the process-wide Settings.Default["IsHost"], so those tests
 * set it to true and put false back in a finally block. One test adds a variable to the
 * EquipmentConfiguration singleton and removes it again. Tests that start the log manager dispose
 * it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Communication;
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

            // Per SECS-II, each format byte holds the format code in its upper six bits and the
            // count of length bytes in its lower two. 0x01 is a list of 7 items, 258 is written as
            // 00 00 01 02 and -2 as FF FE. Only these first 19 bytes are checked byte for byte;
            // the round trip below covers the rest.
            Assert.Equal(new byte[] { 0x01, 7, 0x41, 2, (byte)'A', (byte)'B', 0x21, 1, 0x84, 0xB1, 4, 0, 0, 1, 2, 0x69, 2, 0xFF, 0xFE }, bytes.Take(19));
            var parsed = (ListItem)Item.Parse(bytes);
            // Encoding the parsed list again gives the same bytes, which covers the float, the
            // boolean and the empty list too.
            Assert.Equal(bytes, parsed.ToBinary());
            Assert.Equal("AB", ((AsciiItem)parsed[0]).Value);
            Assert.Equal(258u, (uint)parsed[2]);
            Assert.Equal(-2, (short)parsed[3]);
            Assert.Equal(1.5, (double)parsed[4]);
            Assert.True((bool)parsed[5]);
            // An empty list reports a length of 0.
            Assert.Equal(0, parsed[6].Length);
        }

        [Fact]
        public void C2_items_announce_the_bytes_they_write_so_the_next_item_still_decodes()
        {
            // "Ma\u00DF" is 4 bytes in UTF-8, not 2 per character; a new C2 item writes as Unicode.
            var list = new ListItem(new Char2Item("Ma\u00DF", Char2ItemEncoding.UTF8), new Char2Item(), new AsciiItem("X"));

            // Both C2 items are parsed from one byte array. If the first one's length were wrong,
            // the items after it would be read from the wrong offset.
            var parsed = (ListItem)Item.Parse(list.ToBinary());

            Assert.Equal("Ma\u00DF", ((Char2Item)parsed[0]).Value);
            // A Char2Item made with no arguments reads back as a single space.
            Assert.Equal(" ", ((Char2Item)parsed[1]).Value);
            Assert.Equal("X", ((AsciiItem)parsed[2]).Value);
        }

        [Fact]
        public void Items_are_equal_only_when_all_their_values_are()
        {
            Assert.True(new AsciiItem("LOT1").Equals(new AsciiItem("LOT1")));
            // Multi-value items compare value by value, so a difference in the second value alone
            // makes them unequal.
            Assert.False(new UInt1Item(1, 2).Equals(new UInt1Item(1, 3)));

            var list = new ListItem(new UInt1Item(1, 2), new UInt1Item(1, 3));
            // RemoveItem finds the item by value, so a new instance equal to the second element
            // removes that element and leaves (1, 2) first.
            list.RemoveItem(new UInt1Item(1, 3));
            Assert.Equal(2, ((UInt1Item)list[0])[1]);
        }

        [Fact]
        public void Messages_encode_to_bytes_and_parse_back_to_their_types()
        {
            var s2f41 = HostCommandSendMessage.Create(new ListItem(
                new AsciiItem("PP-SELECT"),
                new ListItem(new Item[] { new ListItem(new AsciiItem("PPID"), new AsciiItem("RECIPE1")) })));

            // The message is parsed back from the body bytes alone, with stream, function and
            // direction given separately.
            var parsedCommand = (HostCommandSendMessage)Message.Parse(2, 41, s2f41.Item.ToBinary(), MessageDirection.HostToEquipment);

            Assert.Equal("PP-SELECT", ((AsciiItem)parsedCommand.Rcmd).Value);
            Assert.Equal("RECIPE1", ((AsciiItem)parsedCommand.GetParameter("PPID")).Value);

            // The alarm is built with the EquipmentSafety category and as set.
            var s5f1 = AlarmReportSendMessage.Create(new Alarm(7, "Door open") { Category = AlarmType.EquipmentSafety }, true);

            var parsedAlarm = (AlarmReportSendMessage)Message.Parse(5, 1, s5f1.Item.ToBinary(), MessageDirection.EquipmentToHost);

            // ALCD carries both the set state and the category in one byte.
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
            // Parsing checks the direction as well as the body.
            Assert.Throws<MessageParsingException>(() => Message.Parse(2, 41, body, MessageDirection.EquipmentToHost));
        }

        [Fact]
        public void Message_factories_build_the_bodies_their_readers_expect()
        {
            // S2F41 from the command alone: L,2 <RCMD> L,0.
            Assert.Equal("START", ((AsciiItem)HostCommandSendMessage.Create(new AsciiItem("START")).Rcmd).Value);

            // S2F41 and S2F42 with parameters: one L,2 per name/value pair. These two factories,
            // and S2F39's, take the direction from the IsHost setting.
            var parameters = new Dictionary<INumericItem, Item> { { new UInt4Item(1), new AsciiItem("A") }, { new UInt4Item(2), new AsciiItem("B") } };
            // The factories below build host-to-equipment messages only while IsHost is true.
            Settings.Default["IsHost"] = true;
            try
            {
                var command = HostCommandSendMessage.Create(new AsciiItem("START"), new[] { new[] { parameters } });
                // Each name/value pair becomes an L,2, so both pairs have length 2.
                Assert.Equal(new[] { 2, 2 }, ((ListItem)((ListItem)command.Item).Items[1]).Items.Select(p => p.Length));
                // S2F39 keeps the DATALENGTH it was given.
                Assert.Equal(1000u, (uint)(UInt4Item)MultiBlockInquireMessage.Create(new UInt4Item(1), new UInt4Item(1000)).Datalength);
            }
            finally
            {
                // IsHost is put back to false so later tests run in the equipment role.
                Settings.Default["IsHost"] = false;
            }
            var acknowledges = new Dictionary<INumericItem, BinaryItem> { { new UInt4Item(1), new BinaryItem(0) }, { new UInt4Item(2), new BinaryItem(3) } };
            // The S2F42 factory is called after IsHost is back to false.
            var acknowledge = HostCommandAcknowledgeMessage.Create(new BinaryItem(1), new[] { new[] { acknowledges } });
            Assert.Equal(new[] { 2, 2 }, ((ListItem)((ListItem)acknowledge.Item).Items[1]).Items.Select(p => p.Length));

            // S6F13: every VID/V pair of a report is read back.
            var variables = new Dictionary<INumericItem, Item> { { new UInt4Item(10), new AsciiItem("X") }, { new UInt4Item(11), new AsciiItem("Y") } };
            var report = new Dictionary<INumericItem, IEnumerable<IDictionary<INumericItem, Item>>> { { new UInt4Item(5), new[] { variables } } };
            var annotated = AnnotatedEventReportSendMessage.Create(new UInt4Item(1), new UInt4Item(2), new[] { report });
            // Both VID/V pairs of report 5 are read back.
            Assert.Equal(2, annotated.ReportList.Single().Vid_V.Count);

            // S2F30 for an unknown constant, S10F2 from the host.
            var names = EquipmentConstantNamelistMessage.Create(new[] { new EquipmentConstant[] { null } }).EquipmentConstantNameList.Single();
            // A null constant gives a null ECID and an empty ECNAME instead of an exception.
            Assert.Null(names.Ecid);
            Assert.Equal("", names.Ecname.Value);
            // S10F2 comes out host-to-equipment even with IsHost false.
            Assert.Equal(MessageDirection.HostToEquipment, TerminalRequestAcknowledge.Create(AcknowledgeCodeS10.AcceptForDisplay).Direction);
        }

        [Fact]
        public void S6F18_carries_each_variable_of_a_report_with_its_value()
        {
            // Variable 3001 goes into the singleton configuration, which the S6F18 factory reads
            // the value from; the finally block removes it.
            EquipmentConfiguration.Instance.VariableCollection.Add(new DataVariable(3001, "Lot id", "", new AsciiItem("LOT1"), GemVariableItem.CustomVariableItem));
            try
            {
                var report = new EventReport(10, "Lot report");
                report.Variables.Add(new UInt4Item(3001));

                // The report lists only VID 3001. Its value "LOT1" is looked up when the message
                // is built.
                var read = AnnotatedEventReportData.Create(new UInt4Item(1), new UInt4Item(100), new[] { report }).ReportList.Single();

                Assert.Equal(10u, (uint)(UInt4Item)read.Rptid);
                Assert.Equal("LOT1", ((AsciiItem)read.Vid_V.Single().Value).Value);
            }
            finally
            {
                // The variable is removed by its VID, so the singleton is left as it was for other
                // tests.
                EquipmentConfiguration.Instance.VariableCollection.Remove(new UInt4Item(3001));
                // The log manager's thread is a foreground thread.
                LogManager.GetInstance().Dispose();
            }
        }

        [Fact]
        public void S2F33_keeps_every_report_of_one_dictionary()
        {
            var reports = new Dictionary<INumericItem, IEnumerable<INumericItem>> { { new UInt4Item(5), new INumericItem[] { new UInt4Item(1), new UInt4Item(2) } }, { new UInt4Item(6), new INumericItem[] { new UInt4Item(3) } } };

            // A host message: the factory takes the direction from the IsHost setting.
            Settings.Default["IsHost"] = true;
            try
            {
                var read = DefineReportMessage.Create(new UInt4Item(1), new[] { reports }).EventReport;

                // Both reports are kept, in dictionary order, each with all its VIDs.
                Assert.Equal(new[] { "5:1,2", "6:3" }, read.Select(r => r.Rptid + ":" + string.Join(",", r.VidList)));
            }
            finally
            {
                Settings.Default["IsHost"] = false;
            }
        }

        [Fact]
        public void S2F33_that_deletes_all_reports_reads_back_an_ASCII_DATAID()
        {
            Settings.Default["IsHost"] = true;
            try
            {
                // Comparing as object uses the item's value equality, so a new AsciiItem "D1"
                // matches.
                Assert.Equal<object>(new AsciiItem("D1"), DefineReportMessage.Create(new AsciiItem("D1")).Dataid);
            }
            finally
            {
                Settings.Default["IsHost"] = false;
            }
        }

        [Fact]
        public void S2F35_keeps_every_event_of_one_dictionary()
        {
            var links = new Dictionary<INumericItem, IEnumerable<INumericItem>> { { new UInt4Item(100), new INumericItem[] { new UInt4Item(10) } }, { new UInt4Item(200), new INumericItem[] { new UInt4Item(10), new UInt4Item(11) } } };

            Settings.Default["IsHost"] = true;
            try
            {
                var read = LinkEventReportMessage.Create(new UInt4Item(1), new[] { links }).EventReport;

                // Both events are kept, with every RPTID of event 200.
                Assert.Equal(new[] { "100:10", "200:10,11" }, read.Select(e => e.Ceid + ":" + string.Join(",", e.RptidList)));
            }
            finally
            {
                Settings.Default["IsHost"] = false;
            }
        }

        [Fact]
        public void Time_spans_with_hundredths_and_communication_settings_are_read()
        {
            // hhmmsscc: the last two digits are hundredths of a second.
            Assert.Equal(TimeSpan.FromMilliseconds(90500), Converter.StringToTimeSpan("00013050"));

            // The Hsms and Secs1 parameter elements may come in either order, and may be empty.
            string path = Path.Combine(Path.GetTempPath(), "secscomm-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                // The Hsms element comes before Secs1 here. T5 is read into SeperationsTo and RTY
                // into RetryLimit.
                File.WriteAllText(path, "<SecsCommunicationSettings DeviceID=\"3\"><Hsms><param name=\"T5\" value=\"4000\"/></Hsms><Secs1><param name=\"RTY\" value=\"7\"/></Secs1></SecsCommunicationSettings>");
                var settings = new CommunicationSettings();
                settings.Load(path);
                Assert.Equal(4000u, settings.HsmsParam.SeperationsTo);
                Assert.Equal(7, settings.Secs1Param.RetryLimit);

                // An empty Hsms element does not stop the Secs1 parameters from being read.
                File.WriteAllText(path, "<SecsCommunicationSettings DeviceID=\"3\"><Hsms/><Secs1><param name=\"RTY\" value=\"6\"/></Secs1></SecsCommunicationSettings>");
                settings.Load(path);
                Assert.Equal(6, settings.Secs1Param.RetryLimit);
            }
            finally
            {
                // The temporary settings file is deleted even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
