namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The corrective actions offered for a wafer loader error.
    /// </summary>
    public enum EnumWaferloaderCorrectiveAction
    {
        /// <summary>
        /// Cancel is value 0, so an unset value means cancel only.
        /// </summary>
        Cancel,
        RetryCancel,
    }
}
