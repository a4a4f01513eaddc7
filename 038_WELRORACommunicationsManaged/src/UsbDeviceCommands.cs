using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CommunicationsManaged
{
    /// <summary>
    /// Commands that are standardized must be implemented in the USB device firmware that is associated with 
    /// a specific product ID
    /// </summary>
    public enum UsbDeviceCommands : byte {
        /// <summary>
        /// The firmware must implement these codes for its product id. WriteFile checks the first
        /// byte of each command against them.
        /// </summary>
        None = 0x00,
        CMD_GENERIC_RUNBOOTLOADER = 0xC8,
        CMD_GENERIC_RESET = 0xC9,
        CMD_GENERIC_DEBUGOUT = 0xCA,
        CMD_GENERIC_READ_EEPROM = 0xCB,
        CMD_GENERIC_WRITE_EEPROM = 0xCC,
        CMD_GENERIC_CHECK_EEPROM = 0xCD,
        /// <summary>
        /// One of only two commands allowed before identity is verified; the other is
        /// CMD_GENERIC_READ_EEPROM.
        /// </summary>
        CMD_GENERIC_READREVISION = 0x16,

    }
}
