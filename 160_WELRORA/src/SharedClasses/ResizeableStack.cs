/*
 * A list of byte arrays used as a stack, with the top at the end. The bounded Push discards the
 * oldest entries from the front until the total array length fits the byte limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELRORA.SharedClasses
{
    public class ResizeableStack:List<byte[]>
    {

        public void Push(byte[] item, Int32 maxByteSize)
        {
            Push(item);
            Resize(maxByteSize);
        }

        public void Push(byte[] item)
        {
            this.Add(item);
        }

        public byte[] Pop()
        {
            if (this.Count > 0)
            {
                byte[] item= this[this.Count - 1];
                this.RemoveAt(this.Count - 1);
                return item;
            }
            // An empty stack returns null instead of throwing.
            return null;
        }

        private int GetByteSize()
        {
            return this.Sum(i => i.Length);
        }

        private void Resize(Int32 byteSize)
        {
            // Removes the oldest entries first. For example, lengths 4,4,4 with a limit of 8 drop
            // one entry. If the newest item alone exceeds the limit, the list is emptied,
            // including that item.
            while(this.Count > 0 && GetByteSize() > byteSize)
            {
                this.RemoveAt(0);
            }
        }

    }
}
