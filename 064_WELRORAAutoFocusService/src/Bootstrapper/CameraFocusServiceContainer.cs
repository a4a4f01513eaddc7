using WELRORA.AutoFocusService.Interfaces;
using WELRORA.AutoFocusService.Services;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.AutoFocusService.Bootstrapper
{
    public class CameraFocusServiceContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            GenericContainerBuilder container = new GenericContainerBuilder();
            // Single instances within this container: the focus service and the serializer it is given.
            container.RegisterSingleInstanceService<CameraFocusService, ICameraFocusService>();
            container.RegisterSingleInstanceService<SerializationServiceUi, ISerializationServiceUi>();

            return container;
        }
    }
}
