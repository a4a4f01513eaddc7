using System;
using System.Linq;
using WELRORA.ByteDataStore;
using Xunit;

public class BaseStoreTests
{
    /// <summary>
    /// The test's own chip: blank bytes are 0xFF, and a read fills the buffer from chip address 0
    /// on, as ImageStoreImpl.RetrievePart does.
    /// </summary>
    internal class Chip : IStoreSizeLimited
    {
        public readonly byte[] Bytes;

        public Chip(int capacity) => Bytes = Enumerable.Repeat(byte.MaxValue, capacity).ToArray();

        public int GetMaxCapacity() => Bytes.Length;
        public int GetTotallyStored() => 0;

        public void RetrievePart(byte[] data, uint destAddress, out uint retrieved)
        {
            retrieved = (uint)Math.Max(0, Math.Min(Bytes.Length, data.Length) - (int)destAddress);
            Buffer.BlockCopy(Bytes, (int)destAddress, data, (int)destAddress, (int)retrieved);
        }

        public void StorePart(byte[] data, uint sourceAddress, uint destAddress, out uint stored)
        {
            stored = (uint)(data.Length - (int)sourceAddress);
            Buffer.BlockCopy(data, (int)sourceAddress, Bytes, (int)destAddress, (int)stored);
        }
    }

    [Fact]
    public void DataStoredAtAnOffsetMayFillTheChipAndReadsBackFromThatOffset()
    {
        var chip = new Chip(64);
        var store = new BaseStore("test", chip);
        byte[] data = Enumerable.Range(1, 40).Select(i => (byte)i).ToArray();

        // 24 + 40 bytes end exactly at the chip's capacity of 64.
        store.Store(data, 24);

        Assert.Equal(data, chip.Bytes.Skip(24));
        Assert.Equal(data, store.Retrieve(24));
    }
}
