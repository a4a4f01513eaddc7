using System.Linq;
using WELRORA.ByteDataStore;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageStoreImpl
{
	/// <summary>
	/// Stores configuration data on a chip of the device. The data passes the decorators in the
	/// order of BaseStore.CompressByteArrayForEeprom: a CRC is put in front, the result is
	/// compressed, the compressed size is put in front, and the chip contents are read back and
	/// verified after writing.
	/// </summary>
	public class ImageStoreForConfigurationData : ImageStoreImpl
	{
		/// <summary>
		/// The undecorated chip contents; Test saves and restores them through it.
		/// </summary>
		private readonly BaseStore baseStore;

		public ImageStoreForConfigurationData(string deviceName, int idInDevice, IDeviceWithCommandsForFlashingEeprom device)
			: base(deviceName, idInDevice, device)
		{
			baseStore = new BaseStore(deviceName, this);
			store = new ChecksumDecorator(
				new CompressionDecorator(
					new SizeDecorator(byteValueWhenNotInitialized,
						new VerifyStorageDecorator(baseStore))));
		}

		/// <summary>
		/// Stores a test pattern of half the capacity through the whole chain and reads it back.
		/// The chip contents found before are written back afterwards, also when the test fails.
		/// </summary>
		public override void Test()
		{
			byte[] saved = baseStore.Retrieve(0);
			try
			{
				byte[] testData = GetTestData(GetMaxCapacity() / 2);
				Store(testData);
				if (!Retrieve().SequenceEqual(testData))
				{
					throw new EepromVerificationException(string.Format("Test of '{0}': the data read back differs from the data stored", Name));
				}
			}
			finally
			{
				baseStore.Store(saved, 0);
				device.FlushEepromData(Chip, 0, (uint)saved.Length);
			}
		}
	}
}
