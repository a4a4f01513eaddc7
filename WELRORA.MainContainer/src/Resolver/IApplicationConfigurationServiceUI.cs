using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.MainContainer.Resolver
{
    /// <summary>
    /// Reads and writes the application's service configuration, a JSON file at
    /// directory/folder/file (Configuration/Application/ApplicationConfiguration.json).
    /// </summary>
    public interface IApplicationConfigurationServiceUI
    {
        /// <summary>
        /// The configuration in the file; the given model when there is no file.
        /// </summary>
        ApplicationServiceConfigurationModel ReadConfigurationFile(ApplicationServiceConfigurationModel defaultModel,
            string directoryName, string folderName, string fileName);

        /// <summary>
        /// Writes the model and returns it. Without a model, an empty configuration is written when
        /// there is no file yet.
        /// </summary>
        ApplicationServiceConfigurationModel SaveConfigurationFile(ApplicationServiceConfigurationModel model,
            string directoryName, string folderName, string fileName);
    }
}
