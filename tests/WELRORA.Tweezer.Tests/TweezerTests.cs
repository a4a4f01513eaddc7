using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WELRORA.CommunicationsManaged;
using WELRORA.CoreTweezerSimulator;
using WELRORA.Tests;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.Tweezer.Tests
{
    // Tweezer (the peripheral) carries WPF views and does not load under Mono; the device beneath it,
    // TweezerInADCounts, is what talks to the tweezer.
    public class TweezerTests
    {
        // Job: with no USB tweezer attached, the tweezer container takes the one 005 simulates on the
        // pipe "simTweezer" (the way TweezerContainer.sGetAllTweezers connects), and it opens and closes.
        [Fact]
        public void TweezerOnTheSimulatorPipeIsFoundAndOpensAndCloses()
        {
            var received = new ReceivedCommands();
            Trace.Listeners.Add(received);
            try
            {
                Assert.Null(TweezerSimulatorConnection.TryConnect());

                using (new SimulatedTweezer())
                using (var tweezer = new TweezerInADCounts(TweezerSimulatorConnection.TryConnect()))
                {
                    // The simulator's EEPROM is blank: no serial number, no configuration (defaults).
                    Assert.Equal(UsbCommunicator.SerialNumberNone, tweezer.SerialNumber);
                    tweezer.Initialize(CancellationToken.None);
                    Assert.True(tweezer.Initialized);

                    tweezer.CloseTweezer();
                    Assert.True(tweezer.IsClosed);
                    tweezer.OpenTweezer();
                    Assert.False(tweezer.IsClosed);

                    // The pipe still answers in step after the two commands.
                    Assert.Throws<EmptyEepromException>(() => tweezer.RetrieveConfiguration());
                    Assert.Equal(2, received.Lines.Count(l => l.EndsWith("< " + TweezerCommands.SetTarget)));
                }
            }
            finally
            {
                Trace.Listeners.Remove(received);
                FreeSimulatorPipe();
            }
        }

        // The simulator's listener stays blocked waiting for a client after Dispose; one short
        // connection lets it end, so the next simulator alone serves "simTweezer".
        internal static void FreeSimulatorPipe()
        {
            TweezerSimulatorConnection.TryConnect()?.Dispose();
        }

        // The sample targets of the tweezer's manual control: fully closed with 20 N is
        // {PARM_SET_ENCODER_MAX, 0, 300}, closing to 40 µm with 2 N {max - 40, 120, 120}, fully opened
        // {0, 1023, 0}, opening 1 mm {max - 1000, 1023, 0}; a force above the max force is refused.
        [Fact]
        public void OpenAndCloseBecomeTargetsInCounts()
        {
            var channel = new Eeprom();
            var tweezer = new TweezerInADCounts(channel);

            tweezer.CloseTweezer(true, 20.0, 0.0);
            tweezer.CloseTweezer(false, 2.0, 40e-6);
            tweezer.OpenTweezer(true, 0.0);
            tweezer.OpenTweezer(false, 1e-3);
            Assert.Throws<TweezerForceProtectionException>(() => tweezer.CloseTweezer(true, 60.0, 0.0));

            Assert.Equal(new[] { "4000 0 300", "3960 120 120", "0 1023 0", "3000 1023 0" }, channel.Targets);
        }

        // The configuration goes into the EEPROM as XML behind its length, in as many writes and reads
        // as the USB reports need, and a tweezer initialized later takes it from there.
        [Fact]
        public void StoredConfigurationIsLoadedOnInitialize()
        {
            var channel = new Eeprom();
            var tweezer = new TweezerInADCounts(channel) { OpeningDistance = 0.0025, ManufacturingDate = new DateTime(2020, 2, 29) };
            tweezer.StoreConfiguration(tweezer.GetConfigAsBytes());

            var again = new TweezerInADCounts(channel);
            again.Initialize(CancellationToken.None);
            Assert.Equal(0.0025, again.OpeningDistance);
            Assert.Equal(new DateTime(2020, 2, 29), again.ManufacturingDate);

            channel.ReadOnly = true;
            again.OpeningDistance = 0.003;
            Assert.Throws<EepromVerificationException>(() => again.StoreConfiguration(again.GetConfigAsBytes()));
        }

        // Job (solbenix's File menu, the machine's backup): every EEPROM bank and the configuration go
        // into files named after the tweezer; a bank's .bin file or the .tw2 file brings it back.
        [Fact]
        public void BackedUpBanksAndConfigurationAreRestored()
        {
            var channel = new Eeprom();
            var tweezer = new TweezerInADCounts(channel) { SerialNumber = "A17", OpeningDistance = 0.002 };
            tweezer.StoreConfiguration(tweezer.GetConfigAsBytes());
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                tweezer.BackupConfigToDirectory(dir);
                Assert.Equal(new[] { "TW2_A17.tw2", "TW2_A17_Bank0.bin", "TW2_A17_Bank1.bin", "TW2_A17_Bank2.bin" },
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));

                tweezer.OpeningDistance = 0.004;
                tweezer.StoreConfiguration(tweezer.GetConfigAsBytes());
                tweezer.RestoreMemoryBank(Path.Combine(dir, "TW2_A17_Bank1.bin"));
                Assert.Equal(0.002, tweezer.OpeningDistance);

                tweezer.OpeningDistance = 0.004;
                tweezer.RestoreMemoryBank(Path.Combine(dir, "TW2_A17.tw2"));
                var again = new TweezerInADCounts(channel);
                again.Initialize(CancellationToken.None);
                Assert.Equal(0.002, again.OpeningDistance);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // solbenix connects to the tweezer it selects and learns whether its EEPROM held a configuration;
        // a bank that does not keep what is written fails its test.
        [Fact]
        public void ConnectTellsWhetherTheEepromHeldAConfigurationAndABadBankFailsItsTest()
        {
            var channel = new Eeprom();
            var tweezer = new TweezerInADCounts(channel);
            tweezer.Connect("A17", out bool loadXML);
            Assert.False(loadXML);
            tweezer.StoreConfiguration(tweezer.GetConfigAsBytes());
            tweezer.Connect("A17", out loadXML);
            Assert.True(loadXML);

            tweezer.TestMemoryBank(2);
            channel.ReadOnly = true;
            Assert.Throws<EepromVerificationException>(() => tweezer.TestMemoryBank(0));
        }

        // The manual control shows the times of the four encoder states in percent, in binary order
        // (the encoder counts in 2-bit Gray code: 00, 01, 11, 10).
        [Fact]
        public void EncoderTimesArePercentagesInBinaryOrder()
        {
            Assert.Equal(new[] { 10.0, 20.0, 40.0, 30.0 }, TweezerInADCounts.Swap2BitGray(TweezerInADCounts.array2percentages(new ushort[] { 10, 20, 30, 40 })));
            Assert.Equal(new[] { 0.0, 0.0, 0.0, 0.0 }, TweezerInADCounts.array2percentages(new ushort[4]));
        }

        private class ReceivedCommands : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }
        }

        /// <summary>
        /// A tweezer's EEPROM behind the USB commands; it records the targets it is sent.
        /// </summary>
        private class Eeprom : ICommunicator
        {
            private readonly byte[][] banks = { new byte[1024], new byte[1024], new byte[1024] };
            public readonly List<string> Targets = new List<string>();
            public bool ReadOnly;

            public byte[] WriteFile(byte[] cmd, bool getAnswer)
            {
                int address = (cmd.Length > 5) ? (cmd[2] << 8) + cmd[3] : 0, length = (cmd.Length > 5) ? (cmd[4] << 8) + cmd[5] : 0;
                Assert.True(cmd.Length <= UsbCommunicator.USBGEN_EP_SIZE);
                switch ((TweezerCommands)cmd[0])
                {
                    case TweezerCommands.ReadEeprom:
                        return banks[cmd[1]].Skip(address).Take(length).ToArray();
                    case TweezerCommands.WriteImageEeprom:
                        if (!ReadOnly) Array.Copy(cmd, 6, banks[cmd[1]], address, length);
                        return null;
                    case TweezerCommands.SetTarget:
                        Targets.Add(string.Join(" ", Enumerable.Range(0, 3).Select(i => (short)((cmd[1 + 2 * i] << 8) + cmd[2 + 2 * i]))));
                        return null;
                    default:
                        return null;
                }
            }
        }
    }

    // Job: started as the assembly launcher starts it (its ILaunchableSimulator export, initialized),
    // the tweezer simulator serves the tweezer on "simTweezer". The export implements the launcher's
    // contract, which names WPF types: Windows only; under Mono TweezerTests runs the simulator
    // beneath it.
    public class LaunchedTweezerSimulatorTests
    {
        [WindowsOnlyFact]
        public void TheLaunchersStartServesTheTweezer()
        {
            try
            {
                using (var launchable = new LaunchableTweezerSimulator())
                {
                    launchable.Initialize(CancellationToken.None);
                    using (var tweezer = new TweezerInADCounts(TweezerSimulatorConnection.TryConnect()))
                    {
                        Assert.Throws<EmptyEepromException>(() => tweezer.RetrieveConfiguration());
                    }
                }
            }
            finally
            {
                TweezerTests.FreeSimulatorPipe();
            }
        }
    }
}
