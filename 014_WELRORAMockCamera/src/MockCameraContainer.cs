/*
 * Provides a single mock camera with serial number "MOCK1", created either explicitly or lazily on
 * the first request for all cameras. The camera is initialized without axes, so its configuration
 * file is loaded but no frame loop starts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using WELRORA.Mock.Camera.Properties;
using WELRORA.SigmaInterfaces;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.Mock.Camera
{
  public class MockCameraContainer : BindableBase, IMockCameraContainer
  {
    public string Name { get; } = "Mock camera container";
    public UIElement UserControl { get; }
    private List<MockCameraApi> _cameras;

    public List<MockCameraApi> Cameras
    {
      get => _cameras;
      set => SetProperty(ref _cameras, value);
    }

    public System.Collections.Generic.List<SigmaInterfaces.ICameraApi> GetAllCameras()
    {
      // Lazy creation covers callers that never invoked InitializeMockCameraContainer.
      if (Cameras == null)
      {
        InitializeCameras();
      }
      return Cameras?.Cast<ICameraApi>().ToList();
    }
    
    public void InitializeMockCameraContainer()
    {
      // Each call replaces the list with a new camera instance.
      InitializeCameras();
    }

    public void Initialize(CancellationToken cancellationToken)
    {
    }

    private void InitializeCameras()
    {
      Cameras = new List<MockCameraApi>();
      var camera = new MockCameraApi();
      // Null axes mean ApplyConfiguration will not start the frame loop for this camera.
      camera.InitializeCamera("MOCK1", null, null);
      Cameras.Add(camera);
    }
  }
}
