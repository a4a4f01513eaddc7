/*
 * Builds a dependency container that holds one shared instance each of the serialization UI,
 * parameter handling, GPIO and camera mock services, each resolved through its interface.
 */
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.Mock.CameraService.Services;

namespace WELRORA.Mock.CameraService.Bootstrapper
{
	internal class MockCameraServiceContainer : IMockCameraServiceContainer
	{
		public GenericContainerBuilder Bootstrap()
		{
			var builder = new GenericContainerBuilder();
			// Only the serialization UI registration enables interface interception; the three
			// mock services are plain single-instance registrations.
			builder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<SerializationServiceUi, ISerializationServiceUi>();
			builder.RegisterSingleInstanceService<MockParameterHandlingService, IMockParameterHandlingService>();
			builder.RegisterSingleInstanceService<MockGpioService, IMockGpioService>();
			builder.RegisterSingleInstanceService<MockCameraService, IMockCameraService>();
			return builder;
		}
	}
}
