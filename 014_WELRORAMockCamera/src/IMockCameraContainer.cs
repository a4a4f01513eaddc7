/*
 * Extends the camera container contract with an explicit initialization step for mock cameras.
 */
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.Camera
{
  public interface IMockCameraContainer: ICameraContainer
  {
    void InitializeMockCameraContainer();
  }
}
