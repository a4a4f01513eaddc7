namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Error numbers of the chip memory stores (EEPROM/flash) and the devices that serve them.
    /// The ERR_EEPROM_* names are the ones the measurement-unit EEPROM code reports.
    /// </summary>
    [ErrorCategory(ErrorCategory.Communication)]
    public enum ApplicationErrorsStorage
    {
        Unspecified = 0,
        AttemptToExceedMaxStorageSize,
        ChipNotFound,
        DataFormatError,
        EepromUnexpectedByteStreamError,
        InvalidArgument,
        NoImageDataYet,
        ProgrammingError,
        SeeInnerException,
        ERR_EEPROM_INVALID_ARGS,
        ERR_EEPROM_COULD_NOT_MAP_SENSOR_ID,
        ERR_EEPROM_STORE_FAILED,
        ERR_EEPROM_RETRIEVE_FAILED,
        ERR_EEPROM_INVALID_BINARY_DATA,
    }
}
