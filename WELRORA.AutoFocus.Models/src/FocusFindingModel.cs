using WELRORA.NuGet.CameraService.Common.Models;

namespace WELRORA.AutoFocus.Models
{
    /// <summary>
    /// Settings of one focus search: how far to search, the Z step between two frames, and the
    /// image area the sharpness is judged on (null: the camera's own focus area).
    /// </summary>
    public class FocusFindingModel
    {
        public FocusFindingModel()
        {
        }

        /// <summary>A copy of another model (its focus area copied too); null gives an empty model.</summary>
        public FocusFindingModel(FocusFindingModel other)
        {
            if (other == null)
            {
                return;
            }
            MaximumSearchDistance = other.MaximumSearchDistance;
            DistanceBetweenConsecutiveFrames = other.DistanceBetweenConsecutiveFrames;
            ImageFormat = other.ImageFormat;
            if (other.FocusArea != null)
            {
                FocusArea = new FocusArea { X = other.FocusArea.X, Y = other.FocusArea.Y, Width = other.FocusArea.Width, Height = other.FocusArea.Height };
            }
        }

        public double MaximumSearchDistance { get; set; }

        public double DistanceBetweenConsecutiveFrames { get; set; }

        public FocusArea FocusArea { get; set; }

        public ImageFormatType ImageFormat { get; set; }
    }

    /// <summary>
    /// A rectangle of the image, in pixels.
    /// </summary>
    public class FocusArea
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
