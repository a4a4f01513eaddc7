/*
 * Plain data holders with public fields only; nothing here validates or relates the values, so any
 * rule on sizes and counts rests with their callers.
 */
namespace WELRORA.UtilsManaged
{
    public class EepromConfig
    {
        public uint size;
        public uint totallyStored;
        public uint maxNrOfBytesToSendInOnePackage;
        public byte byteValueWhenNotInitialized;
    }

    public class EepromData
    {
        public uint destAddress;
        public byte[] data;
        public int i;
        public uint n;
    }

    public class EepromStored
    {
        public uint size;
        public uint stored;
        public uint totallyStored;
    }
}
