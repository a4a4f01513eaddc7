using System.Threading.Tasks;

namespace WELRORA.NuGet.InfrastructureModels
{
    /// <summary>
    /// A resolved application service, as held in <see cref="ApplicationServiceBaseModel.ServiceUiRef"/>.
    /// </summary>
    public interface IApplicationServiceUi
    {
        /// <summary>
        /// Hands the service the application object that owns the shared classes it works with.
        /// </summary>
        Task LoadSharedClassesAsync(object application);
    }
}
