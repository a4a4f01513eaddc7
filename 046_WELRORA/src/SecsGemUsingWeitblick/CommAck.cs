namespace WELRORA.SecsGemUsingWeitblick
{
    /// <summary>The acknowledge of a map data reply (S12); anything but Ok is a refusal.</summary>
    enum CommAck : byte
    {
        Ok = 0,
    }
}
