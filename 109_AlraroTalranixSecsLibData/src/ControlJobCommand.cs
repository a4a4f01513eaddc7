namespace Alraro.Talranix.SecsLib.Data
{
    /// <summary>
    /// Numbering starts at one, so a default zero is not a valid command.
    /// </summary>
    public enum ControlJobCommand
    {
        CJStart=1,
        CJPause=2,
        CJResume=3,
        CJCancel=4,
        CJDeselect=5,
        CJStop=6,
        CJAbort=7,
        CJHOQ=8
    }
}
