namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Interface for any unit capable of providing configuration for archiving.
    /// </summary>
    public interface IBackup : IPeripheral
    {
        /// <summary>
        /// @CloudBackup: returns the configuration, preferably as an xml
        /// </summary>
        byte[] GetConfiguration();
    }
}
