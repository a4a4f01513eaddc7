/*
 * Tests the EEPROM image stores against an in-memory chip. Configuration data goes to the chip as
 * a compressed image and reads back, and raw data goes as it is. Blank or corrupted images and
 * data over a limited capacity are refused, and the memory test puts back what was stored. The
 * device and store refer to each other, so Over builds the store first and hands it to the device
 * before any call. The device then answers every request at once through the store's Handle
 * methods.
 */
using System;
using System.Linq;
using System.Text;
using WELRORA.ByteDataStore;
using WELRORA.ImageStoreImpl;
using WELRORA.SigmaInterfaces;
using Xunit;

public class ImageStoreTests
{
    /// <summary>
    /// The test's own in-memory chip behind the device commands: it answers each request the way
    /// the motherboard's events do, through the store's Handle* methods, one package at a time.
    /// </summary>
    private class InMemoryChipDevice : IDeviceWithCommandsForFlashingEeprom
    {
        /// <summary>
        /// Starts filled with 0xFF, as an erased chip reads.
        /// </summary>
        public readonly byte[] Memory;
        public ImageStoreImpl Store;
        /// <summary>
        /// Reads are served at most this many bytes per request, so larger reads take several
        /// requests.
        /// </summary>
        private const uint package = 32;

        public InMemoryChipDevice(int size) { Memory = Enumerable.Repeat(byte.MaxValue, size).ToArray(); }

        /// <summary>
        /// Answers with the chip's length, 0, the package size and byte.MaxValue, the same value
        /// the memory is filled with.
        /// </summary>
        public void GetEepromConfig(int chip) => Store.HandleEepromConfig((uint)Memory.Length, 0, package, byte.MaxValue);

        public void RetrieveEepromData(int chip, uint n, uint destAddress) =>
            Store.HandleEepromData(destAddress, Memory, (int)destAddress, Math.Min(n, package));

        public void StoreEepromData(int chip, uint sourceAddress, uint destAddress, uint n, byte[] data)
        {
            Buffer.BlockCopy(data, (int)sourceAddress, Memory, (int)destAddress, (int)n);
            // Writes the bytes first and only then reports them stored, so the store sees the
            // memory already changed.
            Store.HandleEepromStored((uint)Memory.Length, n, 0);
        }

        public void ClearEeprom(int chip) { for (int i = 0; i < Memory.Length; i++) Memory[i] = byte.MaxValue; }
        public void FlushEepromData(int chip, uint destinationAddress, uint n) { }
    }

    private static readonly byte[] configuration = Encoding.ASCII.GetBytes(
        "<Configuration><Sensor>1</Sensor><Sensor>2</Sensor><Sensor>3</Sensor></Configuration>");

    private static T Over<T>(InMemoryChipDevice device, Func<InMemoryChipDevice, T> create) where T : ImageStoreImpl
    {
        T store = create(device);
        device.Store = store;
        return store;
    }

    [Fact]
    public void ConfigurationDataIsStoredAsTheCompressedEepromImageAndReadsBack()
    {
        var device = new InMemoryChipDevice(512);
        var store = Over(device, d => new ImageStoreForConfigurationData("MU", 0, d));

        store.Store(configuration);

        // The expected image comes from the same compression call the store is checked against;
        // bytes after it are not compared.
        byte[] image = BaseStore.CompressByteArrayForEeprom(configuration);
        Assert.Equal(image, device.Memory.Take(image.Length));
        // A second store over the same memory reads it back, so nothing is carried in the first
        // store's fields.
        Assert.Equal(configuration, Over(device, d => new ImageStoreForConfigurationData("MU", 0, d)).Retrieve());
    }

    [Fact]
    public void RawDataIsStoredAsItIsAndTheWholeChipReadsBack()
    {
        var device = new InMemoryChipDevice(100);
        var store = Over(device, d => new ImageStoreForRawData("DspFirmwareImage", 2, d));

        store.Store(configuration);

        Assert.Equal(configuration, device.Memory.Take(configuration.Length));
        byte[] chip = store.Retrieve();
        // Raw retrieval returns all 100 bytes: the stored data followed by the untouched 0xFF
        // bytes.
        Assert.Equal(device.Memory, chip);
    }

    [Fact]
    public void CorruptedOrBlankConfigurationImageIsRefused()
    {
        var device = new InMemoryChipDevice(512);
        // A blank chip, all 0xFF, reads as not initialised rather than as bad data.
        Assert.Throws<NotInitializedException>(() => Over(device, d => new ImageStoreForConfigurationData("MU", 0, d)).Retrieve());

        // A bit flipped in the data under the CRC, then compressed and sized as the chain does.
        // (Flipping a compressed byte instead makes Mono's GZipStream throw a plain IOException,
        // where .NET throws the InvalidDataException that CompressionDecorator turns into a retry.)
        byte[] withCrc = ChecksumDecorator.Decorate(configuration);
        withCrc[10] ^= 0x01;
        SizeDecorator.Decorate(CompressionDecorator.Decorate(withCrc)).CopyTo(device.Memory, 0);

        Assert.Throws<InvalidDataStructureException>(() => Over(device, d => new ImageStoreForConfigurationData("MU", 0, d)).Retrieve());
    }

    [Fact]
    public void LimitedCapacityLeavesTheRestOfTheChipUntouched()
    {
        var device = new InMemoryChipDevice(256);
        var store = Over(device, d => new ImageStoreForConfigurationDataLimitedCapacity("TesterEeprom", 0, d, 64));
        // Seed 1 gives the same 100 random bytes on each run, data that does not shrink under
        // compression and so exceeds the 64-byte capacity.
        byte[] incompressible = new byte[100];
        new Random(1).NextBytes(incompressible);

        Assert.Throws<InvalidDataStructureException>(() => store.Store(incompressible));
        // Every byte is still 0xFF: the oversize image is refused before anything is written.
        Assert.All(device.Memory, b => Assert.Equal(byte.MaxValue, b));
    }

    [Fact]
    public void MemoryTestRestoresTheStoredConfiguration()
    {
        var device = new InMemoryChipDevice(512);
        var store = Over(device, d => new ImageStoreForConfigurationData("MU", 0, d));
        store.Store(configuration);
        byte[] before = device.Memory.ToArray();

        store.Test();

        // The copy taken before the test must equal the memory afterwards, byte for byte,
        // including the erased area.
        Assert.Equal(before, device.Memory);
    }
}
