/*
 * Reports a capacity fixed at construction in place of the capacity the device reports.
 */
using WELRORA.ByteDataStore;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageStoreImpl
{
	public class ImageStoreForRawDataWithPreSetMaxCapacity : ImageStoreForRawData
	{
		private readonly int preSetMaxCapacity;
		public ImageStoreForRawDataWithPreSetMaxCapacity(string name, int chip, IDeviceWithCommandsForFlashingEeprom device, int preSetMaxCapacity)
			: base(name, chip, device)
		{
            this.preSetMaxCapacity = preSetMaxCapacity;
        }

		public override int GetMaxCapacity()
		{
			// Kept for its side effect: the first call asks the device for the chip configuration
			// and marks it cached, and the next line then overwrites the capacity.
			base.GetMaxCapacity();
			this.storageSystemVariables.maxCapacity = (uint)preSetMaxCapacity;
			return preSetMaxCapacity;
		}
	}
}
