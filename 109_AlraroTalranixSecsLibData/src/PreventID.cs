/*
 * Two reasons numbered 1 and 2, and the default value 0 has no name.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum PreventID
    {
        WaitingForMaterial = 1,
        JobStateChanged = 2
    }
}
