/*
 * Declares the mock camera contract: a camera API plus two initializers that attach linear X and Y
 * axes.
 */
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.Camera
{
  public interface IMockCameraApi: ICameraApi
  {
    void InitializeCamera(IAxisLinear xAxis, IAxisLinear yAxis);
    void InitializeCamera(string serialNumber, IAxisLinear xAxis, IAxisLinear yAxis);
  }
}
