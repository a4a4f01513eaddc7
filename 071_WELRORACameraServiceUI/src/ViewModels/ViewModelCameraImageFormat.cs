/*
 * Backs an image-format selector for a camera preview: it holds the selected default format,
 * writes user changes to the camera, shifts and rescales the drawn focus area to match the new
 * format, and builds a tooltip for each format from the camera's format settings and sensor size.
 * The camera, its focus service and the drawing tools are reached through the shared preview and
 * drawing-tool objects, and the preview can be replaced later through SetCameraPreview. Handlers
 * for focus status, camera property changes and format updates are re-registered with a
 * remove-then-add pair, so repeated setup never subscribes twice. Format changes reported by the
 * camera update the backing field directly, so they are not written back to the camera.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using WELRORA.AutoFocus.Models;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.CameraService.BackwardsCompatibility;

// ReSharper disable RedundantToStringCall
namespace WELRORA.CameraService.UI.ViewModels
{

    /// <summary>
    /// Remains enabled unless the focus service reports that this preview's camera is focusing.
    /// </summary>
    public class ViewModelCameraImageFormat : BindableBase
    {
        private ViewModelCameraPreview _cameraPreview;
        private readonly ViewModelDrawingTools _drawingTools;

        public ViewModelCameraImageFormat(ViewModelCameraPreview cameraPreview, ViewModelDrawingTools drawingTools)
        {
            _cameraPreview = cameraPreview;
            _drawingTools = drawingTools;
            IsEnabled = true;

            // Settings must be read before the tooltips are built, and both need a camera, so a
            // null preview leaves the defaults and null tooltips.
            InitializeSettingsFromCamera();
            UpdateImageFormatToolTips();

            _cameraPreview?.CameraFocusService.RemoveOnFocusStatusChanged(OnFocusStatusChanged);
            _cameraPreview?.CameraFocusService.AddOnFocusStatusChanged(OnFocusStatusChanged);
        }

        private void InitializeSettingsFromCamera()
        {
            if (_cameraPreview?.Camera != null)
            {
                // Goes through the property setter, so when the camera's default differs from the
                // current value it is written back to the camera and the focus area is remapped
                // from that format to full resolution and back.
                DefaultImageFormat = _cameraPreview.Camera.GetDefaultImageFormat();
                AllowFullResolution = _cameraPreview.Camera.GetAllowFullResolution();
                _cameraPreview.Camera.RemoveOnPropertyChanged(OnViewPropertyChanged);
                _cameraPreview.Camera.AddOnPropertyChanged(OnViewPropertyChanged);
                _cameraPreview.Camera.RemoveOnImageFormatUpdatedHandler(OnImageFormatUpdated);
                _cameraPreview.Camera.AddOnImageFormatUpdatedHandler(OnImageFormatUpdated);
            }
        }

        /// <summary>
        /// Events for other cameras are ignored; for this camera the selector is disabled for as
        /// long as focusing lasts.
        /// </summary>
        private void OnFocusStatusChanged(object sender, FocusStatusChangedEventArgs e)
        {
            if (_cameraPreview?.Camera?.GetCameraId() == e.CameraId)
            {
                IsEnabled = !e.IsFocussing;
            }
        }

        /// <summary>
        /// Called by the camera after a format change; the preview image is dropped when the format
        /// actually in use differs from the one requested.
        /// </summary>
        private void OnImageFormatUpdated(ImageFormatType requestedImageFormat)
        {
            if (_cameraPreview?.Camera?.GetImageFormat() is { } imageFormat)
            {
                if (imageFormat != requestedImageFormat)
                {
                    _cameraPreview.BitmapImage = null;
                }
            }

            // Writes the backing field and raises the notification itself, bypassing the setter so
            // the request is not sent back to the camera.
            if (_defaultImageFormat != requestedImageFormat)
            {
                _defaultImageFormat = requestedImageFormat;
                RaisePropertyChanged(nameof(DefaultImageFormat));
            }
        }

        /// <summary>
        /// Any camera property change re-reads the full-resolution permission; without a camera it
        /// falls back to false.
        /// </summary>
        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            #pragma warning disable 612
            AllowFullResolution = _cameraPreview?.Camera?.GetAllowFullResolution() ?? default;
            #pragma warning restore 612
        }

        /// <summary>
        /// Replaces the preview and repeats constructor setup against it, including the settings
        /// read and tooltip rebuild.
        /// </summary>
        public void SetCameraPreview(ViewModelCameraPreview cameraPreview)
        {
            _cameraPreview = cameraPreview;
            _cameraPreview.CameraFocusService.RemoveOnFocusStatusChanged(OnFocusStatusChanged);
            _cameraPreview.CameraFocusService.AddOnFocusStatusChanged(OnFocusStatusChanged);
            InitializeSettingsFromCamera();
            UpdateImageFormatToolTips();
        }

        /// <summary>
        /// A new GUID per instance, so no two instances share a group name.
        /// </summary>
        private string _groupName = Guid.NewGuid().ToString();
        public string GroupName => _groupName;

        public string FullResolutionToolTip
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public string HalfResolutionAoiToolTip
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public string HalfResolutionSubSampling2ToolTip
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public string QuarterResolutionAoiToolTip
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public string QuarterResolutionSubSampling2ToolTip
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public string QuarterResolutionSubSampling4ToolTip
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public bool AllowFullResolution
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public bool IsEnabled
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        private ImageFormatType _defaultImageFormat = ImageFormatType.QuarterResolutionAOI;
        public ImageFormatType DefaultImageFormat
        {
            get => _defaultImageFormat;
            // Only a real change reaches the camera, so setting the same value twice does no work.
            set
            {
                if (_defaultImageFormat != value)
                {
                    _defaultImageFormat = value;
                    UpdateImageFormat(_defaultImageFormat);
                    RaisePropertyChanged();
                }
            }
        }

        private void UpdateImageFormat(ImageFormatType imageFormat)
        {
            // With no preview or no camera only the property changes; the camera and focus area
            // stay as they are.
            if (_cameraPreview?.Camera == null)
            {
                return;
            }

            // The old format is read before it is overwritten, because the focus area is first
            // mapped from it to full resolution and then from full resolution to the new format.
            ImageFormatType oldFormat = _cameraPreview.Camera.GetDefaultImageFormat();
            _cameraPreview.Camera.SetDefaultImageFormat(imageFormat);

            UpdateFocusArea(oldFormat,ImageFormatType.FullResolution);
            UpdateFocusArea(ImageFormatType.FullResolution, imageFormat);

            // The switch of a running stream is not awaited, so the setter returns before the
            // camera has changed format.
            if (_cameraPreview.Camera.IsStreaming())
            {
                Task.Run(async () =>
                {
                    await _cameraPreview.Camera.OverruleCurrentImageFormatAsync(imageFormat);
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Converts the focus rectangle's coordinates from one format's image to another's by
        /// removing the old crop offset, adding the new one and dividing by the ratio of
        /// sub-sampling factors.
        /// </summary>
        private void UpdateFocusArea(ImageFormatType oldFormat, ImageFormatType newFormat)
        {
            var oldSettings = _cameraPreview.Camera.GetImageFormatSettings()[oldFormat];
            var newSettings = _cameraPreview.Camera.GetImageFormatSettings()[newFormat];

            //some transformations
            _cameraPreview.Camera.GetParameterValue(GenICamParameterId.Width, out long camWidth);
            _cameraPreview.Camera.GetParameterValue(GenICamParameterId.Height, out long camHeight);
            var fullWidth = (double)camWidth / oldSettings.SubSamplingFactor;
            var fullHeight = (double)camHeight / oldSettings.SubSamplingFactor;
            var newFullWidth = (double)camWidth / newSettings.SubSamplingFactor;
            var newFullHeigt = (double)camHeight / newSettings.SubSamplingFactor;

            // A product below 1 marks a format that crops the sensor; for example, sub-sampling 1
            // with a width factor of 0.5 gives 0.5.
            var oldEffectiveWidth = oldSettings.SubSamplingFactor * oldSettings.MaxResolutionWidthFactor;
            var newEffectiveWidth = newSettings.SubSamplingFactor * newSettings.MaxResolutionWidthFactor;
            var zoomFactor = (double)newSettings.SubSamplingFactor / oldSettings.SubSamplingFactor;
            var oldEffectiveCroppedWidth = oldSettings.MaxResolutionWidthFactor * camWidth;
            var oldEffectiveCroppedHeait = oldSettings.MaxResolutionHeightFactor * camHeight;

            var newEffectiveCroppedWidth = newSettings.MaxResolutionWidthFactor * camWidth;
            var newEffectiveCroppedHeait = newSettings.MaxResolutionHeightFactor * camHeight;

            // no meaning calculating logical offset when AOI end
            var apply = oldEffectiveWidth < 1;
            var newApply = newEffectiveWidth < 1;

            // find offset from center for old and new format
            var logicalOffsetX = apply ? (int) ((fullWidth - oldEffectiveCroppedWidth) / 2) : 0;
            var logicalOffsetY = apply ? (int) ((fullHeight - oldEffectiveCroppedHeait) / 2) : 0;
            var newLogicalOffsetX = newApply ? (int) ((newFullWidth - newEffectiveCroppedWidth) / 2) : 0;
            var newLogicalOffsetY = newApply ? (int) ((newFullHeigt - newEffectiveCroppedHeait) / 2) : 0;

            // Calculate difference between last full image, and last resized image 
            var xOffset = (double)logicalOffsetX - newLogicalOffsetX;
            // Calculate difference between last full image, and last resized image 
            var yOffset = (double)logicalOffsetY - newLogicalOffsetY;

            if (newApply)
            {
                // if new format is a format that does sub sampling, the delta between last format and current needs to be reflected in the sub sampled 
                if(newSettings.SubSamplingFactor > 1)
                {
                    xOffset /= newEffectiveWidth;
                    yOffset /= newEffectiveWidth;
                }
            }

            // The offsets are computed first, but without drawing tools or an existing focus area
            // nothing is changed.
            if(_drawingTools == null)
            {
                return;
            }

            var oldArea = _drawingTools.FocusArea;
            if (oldArea == null) return;
            
            // zoomFactor is new sub-sampling over old; going from 1 to 2 halves every value, so
            // Width 800 becomes 400, and each cast truncates toward zero.
            var newArea = new FocusArea
            {
                X = (int)((oldArea.X + xOffset) / zoomFactor),
                Y = (int)((oldArea.Y + yOffset) / zoomFactor),
                Width = (int)(oldArea.Width / zoomFactor),
                Height = (int)(oldArea.Height / zoomFactor)
            };
            _drawingTools.FocusArea = newArea;
            // After the drawing tools receive the new rectangle, it is passed to the preview for
            // evaluation.
            _cameraPreview?.EvaluateFocusArea(_drawingTools.FocusArea);
        }

        /// <summary>
        /// Builds the tooltip from the format's quality label, its scale or field of view, and its
        /// pixel size; without a camera it returns null.
        /// </summary>
        private string ImageFormatToToolTipText(ImageFormatType imageFormat)
        {
            if (_cameraPreview?.Camera == null) { return null; }
            var sb = new StringBuilder();
            sb.Append(ImageFormatToResolutionIndication(imageFormat));
            var settings = _cameraPreview.Camera.GetImageFormatSettings()[imageFormat];
            _cameraPreview.Camera.GetParameterValue(GenICamParameterId.Width, out  long camWidth);
            _cameraPreview.Camera.GetParameterValue(GenICamParameterId.Height, out long camHeight);
            // The pixel size is the sensor size times the format's crop factors, e.g. 4000 x 0.5 =
            // 2000.
            var effectiveWidth = settings.MaxResolutionWidthFactor * camWidth;
            var effectiveHeight = settings.MaxResolutionHeightFactor * camHeight;
            // Reduces to SubSamplingFactor times the crop factor, e.g. 2 x 0.5 = 1, because the
            // sensor width cancels out.
            var scale = settings.SubSamplingFactor * effectiveWidth / camWidth;
            var fieldOfViewHeightScale = settings.SubSamplingFactor * effectiveHeight / camHeight;
            // With a fixed field of view the scales are multiplied by 1000 and by the camera's
            // maximum field of view and shown with the label [mm].
            if (_cameraPreview.Camera.HasFixedFieldOfView())
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, " ({0:F2} [mm] X {1:F2} [mm]",
                    scale * 1000 * _cameraPreview.Camera.GetMaxFieldOfViewWidth(), fieldOfViewHeightScale * 1000 * _cameraPreview.Camera.GetMaxFieldOfViewHeight());
            }
            else
            {
                // Equal width and height scales, within 0.0001, print once with two decimals;
                // otherwise both print as a range with three decimals each.
                var pixelWidthText = Math.Abs(scale - fieldOfViewHeightScale) < 0.0001 
                    ? string.Format(CultureInfo.InvariantCulture,"{0:F2}",scale)
                    : string.Format(CultureInfo.InvariantCulture, "{0,5:F3}..{1,5:F3}", scale, fieldOfViewHeightScale);

                sb.AppendFormat(CultureInfo.InvariantCulture, "({0} X", pixelWidthText);
            }
            sb.AppendFormat(" on {0} [pixels] X {1} [pixels])", effectiveWidth, effectiveHeight);
            return sb.ToString();
        }

        /// <summary>
        /// Maps each format to a coarse speed and quality label; any other value yields an empty
        /// string.
        /// </summary>
        private string ImageFormatToResolutionIndication(ImageFormatType imageFormat)
        {
            switch (imageFormat)
            {
                case ImageFormatType.FullResolution:
                    return "Ultra high-res, but slow";
                case ImageFormatType.HalfResolutionAOI:
                case ImageFormatType.HalfResolutionSubSampling2:
                    return "High-res";
                case ImageFormatType.QuarterResolutionAOI:
                case ImageFormatType.QuarterResolutionSubSampling2:
                case ImageFormatType.QuarterResolutionSubSampling4:
                    return "Low-res";
                default:
                    return "";
            }
        }   

        /// <summary>
        /// Recomputes all six tooltips; each is set to null when no camera is available.
        /// </summary>
        private void UpdateImageFormatToolTips()
        {
            FullResolutionToolTip = ImageFormatToToolTipText(ImageFormatType.FullResolution);
            HalfResolutionAoiToolTip = ImageFormatToToolTipText(ImageFormatType.HalfResolutionAOI);
            HalfResolutionSubSampling2ToolTip = ImageFormatToToolTipText(ImageFormatType.HalfResolutionSubSampling2);
            QuarterResolutionAoiToolTip = ImageFormatToToolTipText(ImageFormatType.QuarterResolutionAOI);
            QuarterResolutionSubSampling2ToolTip = ImageFormatToToolTipText(ImageFormatType.QuarterResolutionSubSampling2);
            QuarterResolutionSubSampling4ToolTip = ImageFormatToToolTipText(ImageFormatType.QuarterResolutionSubSampling4);
        }
    }
}
