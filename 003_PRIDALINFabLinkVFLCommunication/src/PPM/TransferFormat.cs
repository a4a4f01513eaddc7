namespace PRIDALIN.FabLink.VFLCommunication.PPM
{
    public enum TransferFormat : int
    {
        /// <summary>
        /// Unformatted is 0 and Formatted is 1.
        /// </summary>
        Unformatted,
        Formatted
    }
}
