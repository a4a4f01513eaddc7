namespace Alraro.Talranix.SecsLib.Data
{
    /// <summary>
    /// Byte-backed with explicit values that are not contiguous from zero.
    /// </summary>
    public enum ProcessMaterialType : byte
    {
        Carrier = 13,
        Substrate = 14,
    }
}
