using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.NuGet.CameraService.Common.Models;
using Xunit;

namespace WELRORA.CameraService.UI.Tests
{
    public class CameraSettingsViewModelTests
    {
        /// <summary>
        /// With a preview that has no camera, choosing an image format only changes the selection.
        /// </summary>
        [Fact]
        public void ChoosingAnImageFormatWithoutACameraOnlyChangesTheSelection()
        {
            var focus = new CameraFocusServiceUi();
            focus.Initialize();
            var format = new ViewModelCameraImageFormat(new ViewModelCameraPreview(null, null, focus), null);

            format.DefaultImageFormat = ImageFormatType.FullResolution;

            Assert.Equal(ImageFormatType.FullResolution, format.DefaultImageFormat);
        }
    }
}
