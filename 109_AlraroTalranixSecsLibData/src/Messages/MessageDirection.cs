namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// Starts at one so default zero is neither direction.
    /// </summary>
    public enum MessageDirection
    {
       HostToEquipment=1,
       EquipmentToHost
    }
}
