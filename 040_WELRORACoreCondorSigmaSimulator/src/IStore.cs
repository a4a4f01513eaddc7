/*
 * Declares a byte store that can be cleared, queried for its configuration, written to and read
 * back, with sizes and counts returned through out parameters.
 */
namespace WELRORA.CoreCondorSigmaSimulator
{
    public interface IStore
    {
        void Clear();
        void GetConfig(out uint sizeofMem, out uint payLoadFromHostToDevice, out uint totallyStored, out byte byteValueWhenNotInitialized);
        void Store(uint targetAddress, byte[] data, int sourceAddress, uint n, out uint sizeofMem, out uint stored, out uint totallystored);
        void Retrieve(uint n, uint destAddress, out byte[] data, out uint nrOfBytesToCopy);
    }
}
