using System;
using WELRORA.UtilsManaged;

namespace WELRORA.ByteDataStore
{
    /// <summary>
    /// Read back the stored data and verify the contents.
    /// </summary>
    public class VerifyStorageDecorator : StoreDecorator
    {
        public VerifyStorageDecorator(IStoreExtended decoratedStore) : base(decoratedStore)
        {
        }

        /// <summary>
        /// Read back the stored data and verify the contents.
        /// Throw an EepromVerificationException if the read back fails or if the data mismatches.
        /// </summary>
        /// <exception cref="EepromVerificationException"></exception>
        public override void Store(Byte[] data, Int32 offset)
        {
            // The data is written first, then read back.
            decoratedStore.Store(data, offset);
            Utils.ReportProgress(0, "Verifying ...");
            try
            {
                // Read-back uses the same offset that was used to store.
                Byte[] readBackData = decoratedStore.Retrieve(offset: offset);

                if (readBackData == null)
                {
                    throw new EepromVerificationException("cannot read back");
                }

                // A longer read-back is accepted; only the first data.Length bytes are compared.
                if (readBackData.Length < data.Length)
                {
                    throw new EepromVerificationException($"stored {data.Length} bytes, retrieved {readBackData.Length} bytes");
                }

                for (int i = 0; (i < data.Length); i++)
                {
                    if (readBackData[i] != data[i])
                    {
                        throw new EepromVerificationException($"verification failure: stored[{i}] = {data[i]}, retrieved[{i}] = {readBackData[i]}");
                    }
                }
                Utils.ReportProgress(0, "Verification successful");
            }
            catch (Exception ex)
            {
                throw new EepromVerificationException("Verification failed", ex);
            }
        }

        public override Byte[] Retrieve(Int32 offset)
        {
            return decoratedStore.Retrieve(offset);
        }
    }
}
