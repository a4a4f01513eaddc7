/*
 * IStoreExtended adds a maximum capacity to IStore; IStoreSizeLimited describes partial,
 * address-based reads and writes that report byte counts.
 */
using System;

namespace WELRORA.ByteDataStore
{
    public interface IStoreExtended : IStore
    {
        Int32 MaxCapacity { get; }
    }


    public interface IStoreSizeLimited
    {
        Int32 GetMaxCapacity();
        Int32 GetTotallyStored();
        void RetrievePart(Byte[] data, UInt32 destAddress, out UInt32 retrieved);
        void StorePart(Byte[] data, UInt32 sourceAddress, UInt32 destAddress, out UInt32 stored);
    }
}
