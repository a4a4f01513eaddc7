namespace WELRORA.NuGet.CameraService.Common.Models
{
    /// <summary>
    /// How an image format is taken: the subsampling factor, and the image width and height as
    /// fractions of the sensor's maximum.
    /// </summary>
    public class ImageFormatSettings
    {
        public int SubSamplingFactor { get; set; } = 1;
        public double MaxResolutionWidthFactor { get; set; } = 1.0;
        public double MaxResolutionHeightFactor { get; set; } = 1.0;
    }
}
