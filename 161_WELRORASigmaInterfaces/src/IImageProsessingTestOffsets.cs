/*
 * Offsets for image processing tests that raise change notifications. They hold pixel offsets, a
 * taught angle, direction and rotation flags, and a mode for setting offsets from pixel values.
 */
using System.ComponentModel;

namespace WELRORA.SigmaInterfaces
{
    public interface IImageProsessingTestOffsets : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable, so the direction can also be left unset.
        /// </summary>
        bool? BlueDirection { get; }
        bool IgnoreRotation { get; }
        double TeachedAngle { get; }
        double OffsetXInPixels { get; }
        double OffsetYInPixels { get; }
        double DistanceFrom { get; set; }
        double PixelDist { get; set; }
        double OffsetAngleInRadials { get; set; }
        bool SetOffsetsMode { get; set; }
        void SetOffsetsFromPixelValue(double pixelvaluex, double pixelvaluey);
    }
}
