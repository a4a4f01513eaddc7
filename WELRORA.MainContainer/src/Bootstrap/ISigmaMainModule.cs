using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.MainContainer.Bootstrap
{
    /// <summary>
    /// The main module of the Sigma application: builds the container that holds the application's
    /// services (the service UIs of the software modules, the communicators, the main resolver).
    /// </summary>
    public interface ISigmaMainModule
    {
        /// <summary>
        /// Returns a new container with all registrations made; the caller builds it.
        /// </summary>
        GenericContainerBuilder Bootstrap();
    }
}
