namespace WELRORA.AutoFocus.Models
{
    /// <summary>
    /// Settings of one focus search: how far to search, the Z step between two frames, and the
    /// image area the sharpness is judged on (null: the camera's own focus area).
    /// </summary>
    public class FocusFindingModel
    {
        public double MaximumSearchDistance { get; set; }

        public double DistanceBetweenConsecutiveFrames { get; set; }

        public FocusArea FocusArea { get; set; }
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
