/*
 * Keeps the application's service configuration as indented JSON at directory/folder/file, read
 * with Newtonsoft.Json, and falls back to a default the caller supplies.
 */
using System.IO;
using Newtonsoft.Json;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.MainContainer.Resolver
{
    public class ApplicationConfigurationServiceUI : IApplicationConfigurationServiceUI
    {
        public ApplicationServiceConfigurationModel ReadConfigurationFile(ApplicationServiceConfigurationModel defaultModel,
            string directoryName, string folderName, string fileName)
        {
            string path = Path.Combine(directoryName, folderName, fileName);
            if (!File.Exists(path))
            {
                return defaultModel;
            }

            // A file holding only the JSON null yields null and therefore the default; malformed
            // JSON throws from JsonConvert.
            return JsonConvert.DeserializeObject<ApplicationServiceConfigurationModel>(File.ReadAllText(path)) ?? defaultModel;
        }

        public ApplicationServiceConfigurationModel SaveConfigurationFile(ApplicationServiceConfigurationModel model,
            string directoryName, string folderName, string fileName)
        {
            string path = Path.Combine(directoryName, folderName, fileName);
            // With a null model, an existing file is left untouched and only a missing file gets
            // an empty configuration. In both cases a null model returns null, not the object that
            // was written.
            if (model != null || !File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(model ?? new ApplicationServiceConfigurationModel(), Formatting.Indented));
            }

            return model;
        }
    }
}
