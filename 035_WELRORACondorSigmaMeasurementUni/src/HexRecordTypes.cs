namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Intel-HEX record types (byte 3 of a record) the boot loader's file reader handles.
    /// </summary>
    enum HexRecordTypes : byte
    {
        DATA_RECORD = 0,
        END_OF_FILE_RECORD = 1,
        EXT_SEG_ADRS_RECORD = 2,
        EXT_LIN_ADRS_RECORD = 4,
    }
}
