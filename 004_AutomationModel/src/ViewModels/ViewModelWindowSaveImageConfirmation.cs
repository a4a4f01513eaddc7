/*
 * Carries the values shown when a teach image is about to be saved. The constructor fixes every
 * value once, as read-only properties, and only AdditionalInfoText can change afterwards, raising
 * a change notification so a bound view can update.
 */
using AutomationModel.Entries;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// View model of <see cref="Views.WindowSaveImageConfirmation"/>: the Halcon result image of a
    /// teach image with the values it was taken with, and the additional info text the operator may edit.
    /// </summary>
    public class ViewModelWindowSaveImageConfirmation : ViewModelBase
    {
        /// <summary>
        /// Backing field filled by the constructor, so the initial text raises no change
        /// notification.
        /// </summary>
        private string _additionalInfoText;

        public ViewModelWindowSaveImageConfirmation(string halconResultFile, string additionalInfoText, double distanceFrom,
            ENTestQuadrant testQuadrant, double pixelOffsetFromCenterX, double pixelOffsetFromCenterY, double rotation,
            bool clockWise, ITool tool, ICameraServiceUi camera, TestImageProcessingEntry testImageProcessingEntry)
        {
            HalconResultFile = halconResultFile;
            _additionalInfoText = additionalInfoText;
            DistanceFrom = distanceFrom;
            TestQuadrant = testQuadrant;
            PixelOffsetFromCenterX = pixelOffsetFromCenterX;
            PixelOffsetFromCenterY = pixelOffsetFromCenterY;
            Rotation = rotation;
            ClockWise = clockWise;
            Tool = tool;
            Camera = camera;
            TestImageProcessingEntry = testImageProcessingEntry;
        }

        /// <summary>
        /// These have no setter, so a view can only read them.
        /// </summary>
        public string HalconResultFile { get; }
        public double DistanceFrom { get; }
        public ENTestQuadrant TestQuadrant { get; }
        public double PixelOffsetFromCenterX { get; }
        public double PixelOffsetFromCenterY { get; }
        public double Rotation { get; }
        public bool ClockWise { get; }
        public ITool Tool { get; }
        public ICameraServiceUi Camera { get; }
        public TestImageProcessingEntry TestImageProcessingEntry { get; }

        public string AdditionalInfoText
        {
            get => _additionalInfoText;
            set
            {
                // Equal values are ignored, so setting the same text again raises no notification.
                if (_additionalInfoText != value)
                {
                    _additionalInfoText = value;
                    // Raised only after the field holds the new text, so a listener that reads the
                    // property sees the new value.
                    OnPropertyChanged();
                }
            }
        }
    }
}
