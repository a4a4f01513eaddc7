/*
 * Declares how the mock camera service's dependency container gets built.
 */
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.Mock.CameraService.Bootstrapper
{
	internal interface IMockCameraServiceContainer
	{
		GenericContainerBuilder Bootstrap();
	}
}
