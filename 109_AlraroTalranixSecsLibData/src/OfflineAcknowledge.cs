/*
 * A single offline acknowledge value, 0, which is also named OK.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum OfflineAcknowledge
    {
        Offline=0,
        OK = Offline
    }
}
