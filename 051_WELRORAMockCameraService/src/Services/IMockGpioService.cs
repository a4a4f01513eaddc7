/*
 * Adds an initialization step to the shared GPIO handler contract for the mock.
 */
using WELRORA.NuGet.Gpio;

namespace WELRORA.Mock.CameraService.Services
{
	internal interface IMockGpioService: IGpioHandler
    {
		void Initialize();
	}
}
