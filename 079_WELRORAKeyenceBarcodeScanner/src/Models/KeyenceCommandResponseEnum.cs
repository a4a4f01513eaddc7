namespace WELRORA.Keyence.Barcode.Scanner.Models
{
    /// <summary>The first field of a reply: OK, ER (with a command and code) or a bare ERROR.</summary>
    public enum KeyenceCommandResponseEnum
    {
        ER,
        ERROR,
        OK,
    }
}
