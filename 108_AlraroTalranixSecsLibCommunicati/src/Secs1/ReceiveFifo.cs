using System.Threading;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Ring buffer for the received data
	/// </summary>
	class ReceiveFifo
	{
		private ManualResetEvent dataReceivedEvent;
		private int		ri;
		private int		wi;
		private int		max;
		public byte[] receivedBytes;
		/// <summary>
		/// count is static, so every ReceiveFifo instance shares it and each constructor resets it
		/// to 0.
		/// </summary>
		private static	int	count;

		/// <summary>
		/// Constructor
		/// </summary>
		public ReceiveFifo(int size)
		{
			ri = 0;
			wi = 0;
			max = size;
			receivedBytes = new byte[max];
			ReceiveFifo.count = 0;
			dataReceivedEvent = new ManualResetEvent(false); 
							
		}

		/// <summary>
		/// Counts bytes in hte buffer
		/// </summary>
		public int Count
		{
			get
			{
				return count;
			}

			set
			{
				count = value;
			}
		}

		public int Max
		{
			get
			{
				return max;
			}
		}

		/// <summary>
		/// Check if there is a byte in the buffer
		/// </summary>
		/// <returns>true or false</returns>
		public bool IsByte()
		{
			lock (this)
			{
				// Equal indexes mean the buffer is empty.
				return (ri == wi) ? false : true;
			}
		}

		/// <summary>
		/// Returns the next byte
		/// </summary>
		/// <returns>byte</returns>
		public byte ReceivedByte()
		{
			lock (this)
			{
				if (this.ri != this.wi)
				{
					byte val = this.receivedBytes[ri++];

					if (this.ri >= this.max)
					{
						this.ri = 0;
					}

					// The event stays set while unread bytes remain, so waiters only block once
					// the buffer is drained.
					if (this.ri == this.wi) 
						dataReceivedEvent.Reset();

					return val;
				}

				return 0;
			}
		}


    public void AddByte(byte b)
    {
			lock (this)
			{
				// Nothing stops wi from overtaking ri; once size bytes are unread, ri == wi and
				// the buffer reads as empty.
				receivedBytes[wi++] = b;
				if (wi >= max)
				{
					wi = 0;
				}
				dataReceivedEvent.Set();
			}
		}	

    public void WaitForData ()
    {
      dataReceivedEvent.WaitOne();
    }

    /// <summary>
    /// Returns false when no data arrives within timeout milliseconds.
    /// </summary>
    public bool WaitForData (int timeout)
    {
      return dataReceivedEvent.WaitOne (timeout, false);
    }

    public int ReadCount
    {
      get
      {
        return this.ri;
      }
    }

	}
}
