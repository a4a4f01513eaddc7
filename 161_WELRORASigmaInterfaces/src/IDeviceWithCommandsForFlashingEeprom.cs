/*
 * EEPROM commands addressed by chip number: read the config, retrieve, store, clear and flush
 * data. Counts and addresses are unsigned.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IDeviceWithCommandsForFlashingEeprom 
    {
        void GetEepromConfig(int chip);
        void RetrieveEepromData(int chip, uint n, uint destAddress);
        void StoreEepromData(int chip, uint sourceAddress, uint destAddress, uint n, byte[] data);
        void ClearEeprom(int chip);
        void FlushEepromData(int chip, uint destinationAddress, uint n);
    }
}
