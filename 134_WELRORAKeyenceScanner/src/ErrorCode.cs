namespace WELRORA.Keyence.Scanner
{
    /// <summary>
    /// The error number of an "ER,&lt;command&gt;,&lt;code&gt;" reply. No code is named here, so
    /// a code prints as its number.
    /// </summary>
    public enum ErrorCode
    {
    }
}
