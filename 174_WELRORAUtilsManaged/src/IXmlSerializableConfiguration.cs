namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A device whose configuration is kept as an XML image (in its EEPROM, and in backup files): the
    /// image as bytes, and the device configured from such an image.
    /// </summary>
    public interface IXmlSerializableConfiguration
    {
        byte[] GetConfigAsBytes();

        /// <summary>
        /// null sets the configuration to its defaults.
        /// </summary>
        void SetConfigFromBytes(byte[] bytes);

        /// <summary>
        /// File name for a backup of the image.
        /// </summary>
        string SuggestFilename();
    }
}
