using System.Collections.Generic;
using WELRORA.NuGet.CameraService.Common.Models;

namespace WELRORA.NuGet.CameraService.Common.Helper
{
    /// <summary>
    /// The settings of each image format. The name gives the resolution per axis: half is 0.5 and
    /// quarter 0.25 of the sensor. An AOI format crops the centre, so its field of view shrinks
    /// with it; a subsampled format covers subsampling factor times as much.
    /// </summary>
    public static class ImageFormatHelper
    {
        public static readonly Dictionary<ImageFormatType, ImageFormatSettings> ImageFormatSettingsMap =
            new Dictionary<ImageFormatType, ImageFormatSettings>
            {
                { ImageFormatType.FullResolution, Settings(1, 1.0) },
                { ImageFormatType.HalfResolutionAOI, Settings(1, 0.5) },
                { ImageFormatType.HalfResolutionSubSampling2, Settings(2, 0.5) },
                { ImageFormatType.QuarterResolutionAOI, Settings(1, 0.25) },
                { ImageFormatType.QuarterResolutionSubSampling2, Settings(2, 0.25) },
                { ImageFormatType.QuarterResolutionSubSampling4, Settings(4, 0.25) },
            };

        private static ImageFormatSettings Settings(int subSamplingFactor, double resolutionFactor)
        {
            return new ImageFormatSettings
            {
                SubSamplingFactor = subSamplingFactor,
                MaxResolutionWidthFactor = resolutionFactor,
                MaxResolutionHeightFactor = resolutionFactor,
            };
        }
    }
}
