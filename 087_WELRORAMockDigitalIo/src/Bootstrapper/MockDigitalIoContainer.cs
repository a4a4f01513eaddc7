/*
 * Collects the IoC registrations for the mock digital I/O: the digital I/O service and the upline
 * and downline machine UIs are each registered as one shared instance behind its interface, with
 * interface interception enabled. The builder is returned unbuilt, so the caller calls Build
 * before resolving, as the service UI does.
 */
using WELRORA.Mock.DigitalIo.Services;
using WELRORA.Mock.DownlineMachine.ServiceUI;
using WELRORA.Mock.UplineMachine.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.Mock.DigitalIo.Bootstrapper;

internal class MockDigitalIoContainer
{
    public GenericContainerBuilder Bootstrap()
    {
        var genericContainerBuilder = new GenericContainerBuilder();
        genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<MockDigitalIoService, IMockDigitalIoService>();
        genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<MockUplineMachineServiceUi, IMockUplineMachineServiceUi>();
        genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<MockDownlineMachineServiceUi, IMockDownlineMachineServiceUi>();
        return genericContainerBuilder;
    }
}
