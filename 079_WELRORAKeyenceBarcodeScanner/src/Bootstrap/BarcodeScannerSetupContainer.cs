using WELRORA.Keyence.Barcode.Scanner.Service;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.Keyence.Barcode.Scanner.Bootstrap
{
    public class BarcodeScannerSetupContainer : IBarcodeScannerSetupContainer
    {
        /// <summary>
        /// Each call returns a new builder holding the scanner service, registered as a single
        /// instance behind an interface interceptor.
        /// </summary>
        public GenericContainerBuilder Bootstrap()
        {
            var containerBuilder = new GenericContainerBuilder();

            containerBuilder
                .RegisterEnabledInterfaceInterceptorForSingleInstanceService<BarcodeScannerService, IBarcodeScannerService>();

            return containerBuilder;
        }
    }

    public interface IBarcodeScannerSetupContainer
    {
        GenericContainerBuilder Bootstrap();
    }
}
