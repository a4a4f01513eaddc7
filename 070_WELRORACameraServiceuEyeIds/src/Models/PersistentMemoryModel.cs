using WELRORA.AutoFocus.Models;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.Lights.Common;

namespace WELRORA.CameraService.uEyeIds.Models
{
    /// <summary>
    /// The settings a camera carries in its persistent memory, so that a camera moved to another
    /// machine brings its settings, view options, focus settings and lights along.
    /// </summary>
    public class PersistentMemoryModel
    {
        public CameraSettingsModel CameraSettings { get; set; }
        public bool FitImage { get; set; }
        public bool ShouldAutoFocusWhenTakingPictures { get; set; }
        public bool AllowShowToolOverlay { get; set; }
        public bool ShowToolOverlay { get; set; }
        public bool FlipXCoordinate { get; set; }
        public FocusFindingModel FocusSettings { get; set; }
        public LightSettingsModel DomeLight { get; set; }
        public LightSettingsModel CoaxialLight { get; set; }
    }
}
