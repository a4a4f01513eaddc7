using System;
using System.Diagnostics;

namespace WELRORA.CoreCondorSigmaSimulator
{
    /// <summary>
    /// Note that this is not a complete simulation of flash memory,
    /// e.g. the implementation only checks that the addresses for writting to store are not smaller
    /// than that to read, not that all bytes to write a free. 
    /// That is, one may write to an address that has been written before.
    /// In addition, the restriction that no address overflows have occured is not checked.
    /// </summary>
    public class SimulatedStore : IStore
    {
        public SimulatedStore(int payLoadFromHostToDevice)
        {
            PayLoadFromHostToDevice = payLoadFromHostToDevice;

            // 262144 bytes is 256 KiB, the same length as the StoreData array below; change both
            // together or the copies go out of range.
            SizeOfStore = 262144; // Bytes (not udes bytes!)

            // when not initialized be set to 0xFF because of undefined flash memory defaults
            // (fist time init) so startup works allright
            ByteValueWhenNotInitialized = 0xFF; 

            InitiallyWrittenData = new byte[]
            {
                 0x2F, 0x78 // device data format revision
                ,0x2F, 0x81 // device data format revision -- In MTest sw this is 0x2F, 0x80 to ensure that old devices don't start up
                ,0x00, 0x00 // station serial number
                ,0x00, 0x00 // station data format revision
                ,0x00, 0x15 // file count
                ,0x00, 0x00, 0x1F, 0x50 // start of file headers
                ,0x00, 0x00, 0x00, 0x00 // start of data
                                        // no data put in store
            };
            for (int k = 0; k < SizeOfStore; ++k) StoreData[k] = ByteValueWhenNotInitialized;
            // Writes the header straight to address 0 without going through Store, so
            // HighestStoreWrittenTo stays 0 and a caller's first Store may begin at 0.
            WriteDataInStore(0, InitiallyWrittenData, InitiallyWrittenData.Length);
        }

        public void Retrieve(uint n, uint destAddress, out byte[] data, out uint nrOfBytesToCopy)
        {
            // Reads are clamped to the store end: destAddress 262140 with n 10 copies only 4
            // bytes.
            if (destAddress + n <= SizeOfStore)
                nrOfBytesToCopy = n;
            else
                if (destAddress < SizeOfStore)
                {
                    nrOfBytesToCopy = SizeOfStore - destAddress;
                    Debug.Print("Store.Retrieve: simulated end of store memory");
                }
                else
                {
                    nrOfBytesToCopy = 0;
                    // An address at or past the end throws; the out parameters are set first
                    // because C# requires it.
                    throw new ApplicationException("Store.Retrieve: Error!");
                }
            data = new byte[nrOfBytesToCopy];

            Debug.Print("Store.Retrieve: store[{0}, {1})", destAddress, destAddress + nrOfBytesToCopy);
            Array.Copy(StoreData, destAddress, data, 0, nrOfBytesToCopy);
        }

        /// <summary>
        /// Write addresses must not go down. HighestStoreWrittenTo moves to targetAddress + n even
        /// when the write below is dropped at the end of store. The copy always starts at data[0].
        /// </summary>
        public void Store(uint targetAddress, byte[] data, int sourceAddress, uint n, out uint sizeofMem, out uint stored, out uint totallystored)
        {
            if (targetAddress < HighestStoreWrittenTo)
                throw new InvalidOperationException("Store address cannot be lower that what has been written to before");
            else
                HighestStoreWrittenTo = targetAddress + n;

            stored = n;
            sizeofMem = SizeOfStore;
            
            uint m = targetAddress + n;
            // This test is strict, so a write ending exactly at 262144 (for example target 262140,
            // n 4) is not written and reports SizeOfStore as totally stored.
            if (m < sizeofMem)
            {
                totallystored = m;

                Debug.Print("Store.Store: store[{0}, {1})", targetAddress, targetAddress + n);
                WriteDataInStore(targetAddress, data, (int)n);
            }
            else
            {
                totallystored = SizeOfStore;
                Debug.Print("Store.Store: simulated end of store memory");
            }
        }

        /// <summary>
        /// Refills every byte with ByteValueWhenNotInitialized, then rewrites the header.
        /// HighestStoreWrittenTo is reset to 0.
        /// </summary>
        public void Clear()
        {
            // clear store
            for (int k = 0; k < SizeOfStore; ++k) StoreData[k] = ByteValueWhenNotInitialized;
            HighestStoreWrittenTo = 0;
            // write initial data
            WriteDataInStore(0, InitiallyWrittenData, InitiallyWrittenData.Length);
        }

        public void GetConfig(out uint sizeofMem, out uint payLoadFromHostToDevice, out uint totallyStored, out byte byteValueWhenNotInitialized)
        {
            sizeofMem = SizeOfStore;
            payLoadFromHostToDevice = (uint) PayLoadFromHostToDevice;
            // Reports the end of the last accepted Store call, not the header length.
            totallyStored = HighestStoreWrittenTo;
            byteValueWhenNotInitialized = ByteValueWhenNotInitialized;
        }

        /// <summary>
        /// Copies n bytes from data[0], then may stamp an end-of-memory pattern on top of them.
        /// </summary>
        private void WriteDataInStore(uint targetAddress, byte[] data, int n)
        {
            Debug.Print("Store.WriteDataInStore: store[{0}, {1})", targetAddress, targetAddress + n);
            Array.Copy(data, 0, StoreData, targetAddress, n);
            
            // to simulate overflow
            if (targetAddress + n >= SizeOfStore - 4)
            {
                byte[] zeroOne = new byte[4] { 0, 0, 0, 1 }
                     , zeroZero = new byte[4] { 0, 0, 0, 0 };
                // The marker is written after the data copy, so it overwrites whatever data landed
                // in the last 4 bytes.
                Array.Copy(zeroOne, 0, StoreData, SizeOfStore - 4, 4);
                // This also zeroes the first 4 bytes of the store, which hold the first two header
                // words.
                Array.Copy(zeroZero, 0, StoreData, 0, 4);
            }
        }

        private byte[] StoreData = new byte[262144];

        private uint SizeOfStore;
        private byte[] InitiallyWrittenData;
        private int PayLoadFromHostToDevice;
        private byte ByteValueWhenNotInitialized;
        private uint HighestStoreWrittenTo; // this is used to check that new write address
        // are not lower than the current max, e.g. to make sure that all of flash memory in a byte is used before data is overwritten.
    }
}
