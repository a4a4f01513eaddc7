using Alraro.Hosting.Interface;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    /// <summary>
    /// Used to transmitting gem equipment configs between
    /// plugin and main applications.
    /// </summary>
    public interface IGemEqConfiguration : IHostedInterface
    {
        /// <summary>
        /// Gets the equipment configuration.
        /// </summary>
        /// <returns></returns>
        EquipmentConfiguration GetEqConfig();

        /// <summary>
        /// Sets the equipment configuration.
        /// </summary>
        /// <param name="config"></param>
        void SetEqConfig(EquipmentConfiguration config);

        /// <summary>
        /// Save the current equipment configuration to
        /// a file.
        /// </summary>
        void SaveEqConfigToFile();
    }
}
