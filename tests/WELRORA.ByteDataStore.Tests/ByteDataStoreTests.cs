/*
 * Tests the checksum, compression, size and verify decorators stacked over BaseStore on a fake
 * EEPROM. An image stored through the chain must equal CompressByteArrayForEeprom's output and
 * must read back both through the chain and through the static decompressor. A corrupted CRC, a
 * blank or zeroed chip and data larger than the chip must each be refused with their own
 * exception.
 */
using System;
using System.Linq;
using System.Text;
using WELRORA.ByteDataStore;
using Xunit;

public class ByteDataStoreTests
{
    /// <summary>
    /// The test's own fake of an EEPROM chip: blank bytes are 0xFF (as ImageStoreImpl's chips) and
    /// one call moves at most one package, so BaseStore has to loop.
    /// </summary>
    private class FakeChip : IStoreSizeLimited
    {
        public readonly byte[] Bytes;
        /// <summary>
        /// Each call moves at most 32 bytes, so the 512-byte chip needs several StorePart and
        /// RetrievePart calls.
        /// </summary>
        private const int package = 32;

        public FakeChip(int capacity, byte[] image = null)
        {
            Bytes = Enumerable.Repeat(byte.MaxValue, capacity).ToArray();
            // An optional image is placed from address 0, and the rest of the chip stays 0xFF.
            image?.CopyTo(Bytes, 0);
        }

        public int GetMaxCapacity() => Bytes.Length;
        public int GetTotallyStored() => 0;

        public void RetrievePart(byte[] data, uint destAddress, out uint retrieved)
        {
            // A call moves 32 bytes or whatever remains of the buffer after destAddress, so a
            // 100-byte buffer read at address 96 moves 4. Chip and buffer use the same address.
            retrieved = (uint)Math.Min(package, data.Length - (int)destAddress);
            Buffer.BlockCopy(Bytes, (int)destAddress, data, (int)destAddress, (int)retrieved);
        }

        public void StorePart(byte[] data, uint sourceAddress, uint destAddress, out uint stored)
        {
            // Bytes from sourceAddress on are written to the chip at destAddress, again at most 32
            // per call.
            stored = (uint)Math.Min(package, data.Length - (int)sourceAddress);
            Buffer.BlockCopy(data, (int)sourceAddress, Bytes, (int)destAddress, (int)stored);
        }
    }

    // CRC over the raw data, then gzip, then the size header: the order of CompressByteArrayForEeprom.
    private static IStoreExtended Chain(FakeChip chip) =>
        new ChecksumDecorator(new CompressionDecorator(new SizeDecorator(byte.MaxValue,
            new VerifyStorageDecorator(new BaseStore("test", chip)))));

    private static readonly byte[] configuration = Encoding.ASCII.GetBytes(
        "<Configuration><Sensor>1</Sensor><Sensor>2</Sensor><Sensor>3</Sensor></Configuration>");

    [Fact]
    public void ImageWrittenThroughTheChainIsTheCompressedImageAndReadsBack()
    {
        var chip = new FakeChip(512);
        Chain(chip).Store(configuration, 0);

        byte[] image = BaseStore.CompressByteArrayForEeprom(configuration);
        // Only the image's length is compared, because the rest of the chip is still 0xFF.
        Assert.Equal(image, chip.Bytes.Take(image.Length));
        // The static decompressor reads the whole chip, trailing blank bytes included.
        Assert.Equal(configuration, BaseStore.DecompressByteArrayFromEeprom(chip.Bytes));
        // A second chain over a fresh chip preloaded with the image reads back the same data, so
        // nothing kept in the first chain's objects is needed.
        Assert.Equal(configuration, Chain(new FakeChip(512, chip.Bytes)).Retrieve(0));
    }

    [Fact]
    public void CorruptedCrcIsRefused()
    {
        // The image is built by hand in the chain's order: CRC, then compression, then the size
        // header. The bit flipped after the CRC is added survives the compression unchanged.
        byte[] withCrc = ChecksumDecorator.Decorate(configuration);
        withCrc[1] ^= 0x01;
        byte[] image = SizeDecorator.Decorate(CompressionDecorator.Decorate(withCrc));

        var e = Assert.Throws<InvalidDataStructureException>(() => Chain(new FakeChip(512, image)).Retrieve(0));
        Assert.Equal((int)ApplicationErrorsByteDataStore.ChecksumError, e.ErrorNumber);
        Assert.Throws<InvalidDataStructureException>(() => BaseStore.DecompressByteArrayFromEeprom(image));
    }

    [Fact]
    public void BlankOrZeroedChipIsNotInitialized()
    {
        // A chip of all 0xFF bytes and one of 64 zero bytes both count as never written.
        Assert.Throws<NotInitializedException>(() => Chain(new FakeChip(512)).Retrieve(0));
        Assert.Throws<NotInitializedException>(() => BaseStore.DecompressByteArrayFromEeprom(new byte[64]));
    }

    [Fact]
    public void DataLargerThanTheChipIsRefusedBeforeWriting()
    {
        var chip = new FakeChip(16);
        Assert.Throws<InvalidDataStructureException>(() => Chain(chip).Store(configuration, 0));
        // Every byte is still blank, so the size check happens before any StorePart call.
        Assert.All(chip.Bytes, b => Assert.Equal(byte.MaxValue, b));
    }
}
