using WELRORA.ByteDataStore;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageStoreImpl
{
	/// <summary>
	/// Implements the storage of configuration data if its size can be restricted.
	/// Example the system configuration  on X-AXIS could have an initial size of 2046 bytes
	/// limiting the maximum capacity to 2046 bytes. The Bootloader should not be overwritten.
	/// </summary>
	public class ImageStoreForConfigurationDataLimitedCapacity : ImageStoreForConfigurationData
	{
		private readonly int capacityUsed;

		public ImageStoreForConfigurationDataLimitedCapacity(string name, int chip, IDeviceWithCommandsForFlashingEeprom device, int capacityUsed)
			: base(name, chip, device)
		{
			this.capacityUsed = capacityUsed;
		}

		/// <summary>
		/// Reports the smaller of capacityUsed and the chip capacity. With capacityUsed 2046 this
		/// gives 2046 on a 4096-byte chip and 1024 on a 1024-byte chip.
		/// </summary>
		public override int GetMaxCapacity()
		{
			int maxCapacity = base.GetMaxCapacity();
			return capacityUsed <= maxCapacity ? capacityUsed : maxCapacity;
		}
	}
}
