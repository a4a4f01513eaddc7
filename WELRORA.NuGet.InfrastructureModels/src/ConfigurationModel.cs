using System.Collections.Generic;

namespace WELRORA.NuGet.InfrastructureModels
{
    /// <summary>
    /// Content of the signed software authorisation file of one machine.
    /// </summary>
    public class ConfigurationModel
    {
        /// <summary>
        /// Serial number of the machine's DSP; the file is valid only on that machine.
        /// </summary>
        public string DspSerialNumber { get; set; }

        public List<SoftwareFeatureModel> SoftwareFeatures { get; set; } = new List<SoftwareFeatureModel>();
    }
}
