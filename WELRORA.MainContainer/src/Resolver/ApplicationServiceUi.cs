using System.Threading.Tasks;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.MainContainer.Resolver
{
    /// <summary>
    /// A software module as the configuration starts it: the module's service UI (the same
    /// instance that <see cref="ISigmaMainResolver.ResolveService{T}"/> gives). A service that takes
    /// the application's shared classes itself gets them; the others are joined to the application
    /// by the main window when it declares the available modules.
    /// </summary>
    public class ApplicationServiceUi<TService> : IApplicationServiceUi
    {
        public ApplicationServiceUi(TService service)
        {
            Service = service;
        }

        public TService Service { get; }

        public Task LoadSharedClassesAsync(object application)
        {
            return Service is IApplicationServiceUi applicationService
                ? applicationService.LoadSharedClassesAsync(application)
                : Task.FromResult(0);
        }
    }
}
