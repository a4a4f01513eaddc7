namespace Alraro.Talranix.SecsLib.Data
{
    /// <summary>
    /// Starts at one, so a default zero is not a valid order.
    /// </summary>
    public enum ProcessOrderManagement
    {
        ARRIVAL=1,
        OPTIMIZE=2,
        LIST=3,
        /// <summary>
        /// The equipment orders the processing.
        /// </summary>
        Managed = OPTIMIZE
    }
}
