namespace WELRORA.CameraService.UI.Models
{
    /// <summary>
    /// Thse model class FiducialSegment is used to paint one line segment of the fiducial in the camera preview.
    /// </summary>
    public class FiducialSegment
    {
        /// <summary>
        /// The x coordinate of the start pixel of the fiducial line segment.
        /// </summary>
        public double X1 { get; set; }

        /// <summary>
        /// The y coordinate of the start pixel of the fiducial line segment.
        /// </summary>
        public double Y1 { get; set; }

        /// <summary>
        /// The x coordinate of the end pixel of the fiducial line segment.
        /// </summary>
        public double X2 { get; set; }

        /// <summary>
        /// The y coordinate of the endpixel of the fiducial line segment.
        /// </summary>
        public double Y2 { get; set; }
        
        /// <summary>
        /// Determines whether this segment is part of the center cross.
        /// </summary>
        public bool IsCenterCrossSegment { get; set; }

        /// <summary>
        /// Determines whether the fiducial was recognized.
        /// </summary>
        public bool IsRecognized { get; set; }
    }
}
