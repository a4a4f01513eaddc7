using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The bytes one read of a device channel returned.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }
}
