namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// A SECS-II data item (implemented by Item).
    /// </summary>
    public interface IItem
    {
    }

    /// <summary>
    /// An item that may stand where the standard allows either a numeric or an ASCII value
    /// (RCMD, RPTID, VID, DATAID, ...).
    /// </summary>
    public interface INumericOrAsciiItem : IItem
    {
    }

    /// <summary>
    /// An integer or floating point item.
    /// </summary>
    public interface INumericItem : INumericOrAsciiItem
    {
    }
}
