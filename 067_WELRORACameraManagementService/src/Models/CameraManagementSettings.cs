using System.Collections.Generic;

namespace WELRORA.CameraManagementService.Models
{
    /// <summary>
    /// Contains settings for the camera management.
    /// </summary>
    public record CameraManagementSettings
    {
        /// <summary>
        /// The mapping of camera serial numbers to a cameraservice instance id.
        /// </summary>
        public Dictionary<string, int> CameraMapping { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// The mapping of light serial number to light instance id.
        /// </summary>
        public Dictionary<string, string> LightMapping { get; set; } = new Dictionary<string, string>();
    }
}
