using System.Collections.Generic;

namespace WELRORA.NuGet.InfrastructureModels
{
    /// <summary>
    /// The application's service configuration: one entry per service, keyed by its service id.
    /// </summary>
    public class ApplicationServiceConfigurationModel
    {
        public Dictionary<string, ApplicationServiceBaseModel> ApplicationServices { get; set; } =
            new Dictionary<string, ApplicationServiceBaseModel>();
    }
}
