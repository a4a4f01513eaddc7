using System;
using System.Linq;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Contains the checksum
	/// </summary>
  class CheckSum
  {
    private byte[] checkSum;
    private int count;
 
    public CheckSum()
    {
			checkSum = new byte[2];
			count = 0;
    }

		/// <summary>
		/// Adds a checkusm
		/// </summary>
		/// <param name="checkSumData">checksum</param>
    public void Add(byte checkSumData)
    {
      if (count < 2)
      {
				checkSum[count++] = checkSumData;
      }
    }

		/// <summary>
		/// Counts bytes
		/// </summary>
		public int Count
    {
      get { return count; }
    }
		/// <summary>
		/// Compares two checksums
		/// </summary>
		/// <param name="blockHeader">block header</param>
		/// <param name="data">data bytes</param>
		/// <returns>true or false</returns>
		public bool Compare (BlockHeader blockHeader, Data data)
		{
			int sum = 0; 
			int index = 0;
			int receivedByte = 0;
			
			// The received checksum is big-endian, so bytes 01 2C give 300.
			receivedByte = checkSum[1];
			receivedByte +=  checkSum[0] * 16 * 16;

			// The sum runs over the data bytes and then the header bytes in an int, with no 16-bit
			// wrap before the compare.
			while (index < data.Count)
			{
				sum += data.Get (index++);
			}

			index = 0;

			while (index < blockHeader.Count)
			{
				sum += blockHeader.Get (index++);
			}

			if (receivedByte == sum)
			{
				return true;
			}

			return false;
		}

    public byte[] ToArray()
    {
      // Returns a copy, so callers cannot change the stored bytes.
      byte[] cs = new byte[this.checkSum.Length];
      Array.Copy(this.checkSum, cs, this.checkSum.Length);
      return cs;
    }

  }
}
