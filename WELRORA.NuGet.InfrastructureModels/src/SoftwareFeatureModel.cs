namespace WELRORA.NuGet.InfrastructureModels
{
    /// <summary>
    /// One software feature of the authorisation file: a service id and whether it is enabled.
    /// </summary>
    public class SoftwareFeatureModel
    {
        public string Id { get; set; }

        public bool IsEnabled { get; set; }
    }
}
