/*
 * Online acknowledge codes 0 to 2, each with a shorter alias of the same value.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum OnlineAcknowledge
    {
        OnlineAccepted=0,
        OnlineNotAllowed=1,
        EquipmentAlreadyOnline=2,
        OK = OnlineAccepted,
        NotAllowed = OnlineNotAllowed,
        AlreadyOnline = EquipmentAlreadyOnline
    }
}
