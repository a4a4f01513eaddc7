using System;

namespace WELRORA.CameraService.UI.Models
{
    /// <summary>
    /// The model class AdaptableCameraPreviewSettings should be used within a ViewModelCameraPreview when stream is set from "outside" and the view is to be adapted.
    /// </summary>
    public class AdaptableCameraPreviewSettings
    {
        /// <summary>
        /// Gets the value whether the camera preview is shown (false: white image).
        /// </summary>
        public bool ShowCameraPreview { get; set; } = true;

        /// <summary>
        /// Gets the value whether the light settings are shown.
        /// </summary>
        public bool ShowLightSettings { get; set; } = true;

        /// <summary>
        /// Gets the value whether the settings for setting brightness offset are shown.
        /// </summary>
        public bool ShowBrightnessSettings { get; set; } = true;

        /// <summary>
        /// Gets the value whether the settings for setting image type and image format are shown.
        /// </summary>
        public bool ShowImageFormatSettings { get; set; } = true;

        /// <summary>
        /// Gets the value whether there are the drawing tools (i.e. measuring rectangle, caliper and region of interest) shown.
        /// </summary>
        public bool ShowDrawingTools { get; set; } = true;

        /// <summary>
        /// Gets the action to call when the user control UserControlCameraPreviewSettings should be canceled.
        /// </summary>
        public Action OnCancel { get; set; } = () => { };

        /// <summary>
        /// Gets the action to call when the user control UserControlCameraPreviewSettings should be saved.
        /// </summary>
        public Action OnSave { get; set; } = () => { };
    }
}
