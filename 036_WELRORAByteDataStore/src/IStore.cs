using System;

namespace WELRORA.ByteDataStore
{
	/// <summary>
	/// Stores and retrieves whole byte arrays at an offset, default zero.
	/// </summary>
	public interface IStore
    {
		void Store(Byte[] data, Int32 offset = 0);
		Byte[] Retrieve(Int32 offset = 0);
	}
}
