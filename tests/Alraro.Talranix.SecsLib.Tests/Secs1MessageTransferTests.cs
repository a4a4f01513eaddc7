/*
 * Pushes a two-block SECS-I message into Secs1MessageTransfer one byte at a time, with no serial
 * port, and waits for its MessageReceivedEvent. The private receive FIFO is reached through
 * reflection, by its field name receiveFifo and its AddByte method. The transfer must be enabled
 * before bytes are fed in. Disposing the test class disposes the process-wide log manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Communication;
using Alraro.Talranix.SecsLib.Communication.Secs1;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Items;
using Xunit;

namespace Alraro.Talranix.SecsLib.Tests
{
    public class Secs1MessageTransferTests : IDisposable
    {
        /// <summary>
        /// ENQ, then one S2F41 W block for device 10 with system bytes 7: length, header, data,
        /// checksum (high byte first).
        /// </summary>
        private static IEnumerable<byte> Block(int number, bool last, byte[] data)
        {
            // 0x82 is stream 2 with the W bit set. The fifth byte carries the E bit, so only the
            // last block ends the message. The sixth byte is the block number.
            var header = new byte[] { 0, 10, 0x82, 41, (byte)(last ? 0x80 : 0), (byte)number, 0, 0, 0, 7 };
            // The checksum is the plain sum of the header and data bytes, taken as a 16-bit value.
            int sum = header.Concat(data).Sum(b => b);
            // The length byte counts the 10 header bytes plus the data; it does not count the ENQ,
            // itself or the two checksum bytes.
            return new byte[] { 0x05, (byte)(10 + data.Length) }.Concat(header).Concat(data).Concat(new[] { (byte)(sum >> 8), (byte)sum });
        }

        [Fact]
        public void A_primary_in_two_blocks_from_the_other_side_arrives()
        {
            var transfer = new Secs1MessageTransfer(new CommunicationSettings());
            var received = new ManualResetEventSlim();
            Message primary = null;
            transfer.MessageReceivedEvent += (s, e) => { primary = e.Transaction.Primary; received.Set(); };
            byte[] body = new ListItem(new AsciiItem("START"), new ListItem()).ToBinary();
            try
            {
                // No serial port here: the bytes go straight into the receive FIFO.
                transfer.EnableCommunication();
                object fifo = typeof(Secs1MessageTransfer).GetField("receiveFifo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(transfer);
                MethodInfo addByte = fifo.GetType().GetMethod("AddByte");
                // The body is split after its 4th byte, so the event can fire only after the
                // transfer joins block 1 and block 2 into one message.
                foreach (byte b in Block(1, false, body.Take(4).ToArray()).Concat(Block(2, true, body.Skip(4).ToArray())))
                    addByte.Invoke(fifo, new object[] { b });

                Assert.True(received.Wait(TimeSpan.FromSeconds(10)), "S2F41 not received");
                Assert.Equal("START", ((AsciiItem)((HostCommandSendMessage)primary).Rcmd).Value);
            }
            finally
            {
                // The transfer is disposed even when an assertion fails.
                transfer.Dispose();
            }
        }

        public void Dispose()
        {
            // The log manager's thread is a foreground thread.
            LogManager.GetInstance().Dispose();
        }
    }
}
