using System.Collections.Generic;

namespace WELRORA.NuGet.CameraService.Common.Models
{
    /// <summary>
    /// A camera's stored settings: the service's own settings and the parameter values.
    /// </summary>
    public class CameraSettingsModel
    {
        public string SerialNumber { get; set; }
        public string LutFilePath { get; set; }
        public bool IsLutEnabled { get; set; }
        public ImageFormatType DefaultImageFormat { get; set; }
        public double DefaultFrameRate { get; set; }
        public bool FixedFieldOfView { get; set; }
        public double FieldOfViewWidth { get; set; }
        public double FieldOfViewHeight { get; set; }
        public double MaxFieldOfViewWidth { get; set; }
        public double MaxFieldOfViewHeight { get; set; }
        public double MasterGain { get; set; }
        public double RedGain { get; set; }
        public double GreenGain { get; set; }
        public double BlueGain { get; set; }
        public bool UseParallelPixelCopying { get; set; }
        public bool UseFastBitmapInterpolation { get; set; }
        public List<CameraParameterModel> Parameters { get; set; } = new List<CameraParameterModel>();
    }

    /// <summary>
    /// A parameter value as text (invariant culture), stored under the parameter's name.
    /// </summary>
    public class CameraParameterModel
    {
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
    }
}
