namespace WELRORA.Keyence.TouchdownPositionSensor.Models
{
    public enum KeyenceCommandEnum
    {
        /// <summary>
        /// MS replies are decoded as position readings; M0 has no handling in the response parser.
        /// </summary>
        MS, // processing measurement command
        M0, // processing measurement command
        SW, // processing setting write command
        SR  // processing setting read command
    }

    /// <summary>
    /// Of these values, only ER is matched by the response parser.
    /// </summary>
    public enum KeyenceCommandResponseEnum
    {
        ER,
        ERR,
        ERROR,
        OK
    }

    public enum KeyenceCommandErrorCode
    {
        None = 0,
        UnexpectedResponse = 1,
        DataOutsideRange = 9,
        /// <summary>
        /// Both protection errors share the value 14, so a cast from 14 cannot tell them apart.
        /// </summary>
        DataNumberIsWriteProtected = 14,
        DataNumberIsReadProtected = 14,
        IncorrectCommandFormat = 255
    }

    // setting command qualifier
    public enum KeyenceDataNumberEnum
    {
        /// <summary>
        /// Maps to an empty data number string.
        /// </summary>
        None = 0, // no qualifier to be react as some special treatment
        PerformPresetRequest = 1,
        Bank0_HighSetting = 2,
        Bank0_PresetValue = 3,
        ProductName = 4,
        SeriesVersion = 5
    }
}
