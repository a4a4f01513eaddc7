using WELRORA.CameraService.UI.Helper;
using WELRORA.Mock.CameraService.ServiceUI;
using Xunit;

namespace WELRORA.CameraService.UI.Tests
{
    public class CameraPreviewRegistrationTests
    {
        /// <summary>
        /// Every view of a camera gets the same preview view model until the preview is closed;
        /// there is none without a camera.
        /// </summary>
        [Fact]
        public void OnePreviewViewModelPerCameraUntilClosed()
        {
            var camera = new MockCameraServiceUi();

            var first = CameraViewModelAndViewRegistration.GetCameraPreviewViewModel(camera, null, null);
            Assert.Same(first, CameraViewModelAndViewRegistration.GetCameraPreviewViewModel(camera, null, null));
            Assert.NotSame(first, CameraViewModelAndViewRegistration.GetCameraPreviewViewModel(new MockCameraServiceUi(), null, null));

            CameraViewModelAndViewRegistration.CloseCameraPreviewView(camera);
            Assert.NotSame(first, CameraViewModelAndViewRegistration.GetCameraPreviewViewModel(camera, null, null));
            Assert.Null(CameraViewModelAndViewRegistration.GetCameraPreviewViewModel(null, null, null));
        }
    }
}
