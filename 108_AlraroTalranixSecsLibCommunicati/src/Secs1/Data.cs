using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Holds data bytes
	/// </summary>
	class Data
	{
		private List<byte> data;

		/// <summary>
		/// Constructor
		/// </summary>
		public Data ()
		{
			data = new List<byte> ();
		}

		/// <summary>
		/// Adds byte to the container
		/// </summary>
		public void Add (byte data)
		{
			this.data.Add(data);
		}

		/// <summary>
		/// Number of bytes in the container
		/// </summary>
		public int Count
		{
			get
			{
				return this.data.Count;
			}
		}

		/// <summary>
		/// Returns the data at the specified index
		/// </summary>
		/// <param name="indexData">index of the data to return</param>
		public byte Get (int indexData)
		{
			// Reads past the end return 0 rather than throwing; Block.Compare relies on this.
			if (indexData < this.data.Count)
			{
				return (this.data[indexData]);
			}

			return 0;
		}

		public byte[] ToArray()
		{
			return data.ToArray();
		}
	}
}
