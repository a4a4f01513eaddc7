namespace Alraro.Talranix.SecsLib.Data
{
    /// <summary>
    /// Byte-backed with explicit values that are not contiguous from zero.
    /// </summary>
    public enum ProcessMaterialType : byte
    {
        Carrier = 13,
        Substrate = 14,
        /// <summary>
        /// Entries are lists whose first item is the carrier ID (format 13).
        /// </summary>
        Object_Id_Format = Carrier,
        /// <summary>
        /// Entries are the material IDs themselves (format 14).
        /// </summary>
        Slot_Format = Substrate,
    }
}
