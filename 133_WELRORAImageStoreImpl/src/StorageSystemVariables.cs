/*
 * A mutable record from which an image store's request methods read what its Handle callbacks last
 * recorded.
 */
using System;

namespace WELRORA.ImageStoreImpl
{
	public class StorageSystemVariables
	{
		public UInt32 stored;
		public UInt32 retrieved;
		public byte[] receivedData = null;
		public UInt32 totallyStored;

		public UInt32 totallyRetrieved;
		public UInt32 maxNrOfBytesToSendInOnePackage;
		public UInt32 maxCapacity;
		public bool configurationCached = false;
	}
}
