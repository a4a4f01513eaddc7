/*
 * Allowed directions are numbered from 1: EquipmentToHostOnly is 2 and Both is 3.
 */
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    public enum MessageAllowedDirection
    {
        HostToEquipmentOnly=1,
        EquipmentToHostOnly,
        Both,
        HostToEquipment = HostToEquipmentOnly
    }
}
