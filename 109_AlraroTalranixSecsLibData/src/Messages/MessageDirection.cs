namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// Starts at one so default zero is neither direction.
    /// </summary>
    public enum MessageDirection
    {
       HostToEquipment=1,
       EquipmentToHost,
       HOST_TO_EQUIPMENT = HostToEquipment,
       EQUIPMENT_TO_HOST = EquipmentToHost,
       /// <summary>
       /// Sent by the host (as HostToEquipment).
       /// </summary>
       Primary = HostToEquipment,
       /// <summary>
       /// Sent by the equipment (as EquipmentToHost).
       /// </summary>
       Secondary = EquipmentToHost
    }
}
