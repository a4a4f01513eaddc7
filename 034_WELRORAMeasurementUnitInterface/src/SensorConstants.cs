namespace WELRORA.MeasurementUnitInterface
{
    public static class SensorConstants
    {
        public static readonly int offsetToFrondEndConfig = 0; // Byte offset to FrondEndRegisters

        /// <summary>
        /// The serial number spans bytes 160 to 167 (160 + 8). Freely programmable data starts at
        /// 170, all inside the 2048-byte EEPROM.
        /// </summary>
        public static readonly int offsetToSerialNumber = 160; // Byte offset to SensorSerialNumber
        public static readonly int sizeSerialNumber = 8; // Byte size of SensorSerialNumber

        public static readonly int offsetToFreelyProgrammableData = 170; // Byte offset to freely programmable data
        public static readonly int sizeOfSensorEeprom = 2048; // Byte size of complete EEPROM
    }
}
