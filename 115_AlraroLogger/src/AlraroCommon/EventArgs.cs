using System;

namespace Alraro.Common
{
    /// <summary>
    /// Data received from a socket.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public DataEventArgs(byte[] data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// A row index that was selected.
    /// </summary>
    public class IndexEventArgs : EventArgs
    {
        public int Index { get; private set; }

        public IndexEventArgs(int index)
        {
            Index = index;
        }
    }

    /// <summary>
    /// The first visible row after a scroll.
    /// </summary>
    public class DataScrollEventArgs : EventArgs
    {
        public int Index { get; private set; }

        public DataScrollEventArgs(int index)
        {
            Index = index;
        }
    }

    /// <summary>
    /// A range of rows that was removed.
    /// </summary>
    public class RemoveRangeEventArgs : EventArgs
    {
        public int Index { get; private set; }
        public int Count { get; private set; }

        public RemoveRangeEventArgs(int index, int count)
        {
            Index = index;
            Count = count;
        }
    }
}
