using System.Linq;
using WELRORA.ByteDataStore;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageStoreImpl
{
	/// <summary>
	/// Stores bytes on a chip of the device as they are (firmware images, sensor EEPROMs): no
	/// decorator is put around the chip, the callers add their own checksum or compression where
	/// they need one (TransmitFileContents, ImageStoreForSensorAssembly). Retrieve returns the
	/// whole chip contents.
	/// </summary>
	public class ImageStoreForRawData : ImageStoreImpl
	{
		public ImageStoreForRawData(string deviceName, int idInDevice, IDeviceWithCommandsForFlashingEeprom device)
			: base(deviceName, idInDevice, device)
		{
			store = new BaseStore(deviceName, this);
		}

		/// <summary>
		/// Fills the chip with a test pattern and reads it back. The chip contents found before
		/// are written back afterwards, also when the test fails.
		/// </summary>
		public override void Test()
		{
			byte[] saved = store.Retrieve(0);
			try
			{
				byte[] testData = GetTestData(saved.Length);
				Store(testData);
				if (!store.Retrieve(0).SequenceEqual(testData))
				{
					throw new EepromVerificationException(string.Format("Test of '{0}': the data read back differs from the data stored", Name));
				}
			}
			finally
			{
				Store(saved);
			}
		}
	}
}
