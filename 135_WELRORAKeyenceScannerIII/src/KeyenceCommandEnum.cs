namespace WELRORA.Keyence.ScannerIII
{
    /// <summary>
    /// The reader's text commands; the member name is the command sent (and echoed in its reply).
    /// </summary>
    public enum KeyenceCommandEnum
    {
        AMOFF,
        AMON,
        CANCEL,
        EMAC,
        KEYENCE,
        LDOFF,
        LDON,
        LOFF,
        LON,
        RESET,
    }

    /// <summary>
    /// The error number of an "ER,&lt;command&gt;,&lt;code&gt;" reply. No code is named here, so
    /// a code prints as its number.
    /// </summary>
    public enum KeyenceCommandErrorCode
    {
    }
}
