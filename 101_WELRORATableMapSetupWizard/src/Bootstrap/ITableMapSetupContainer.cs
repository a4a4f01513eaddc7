/*
 * Declares the contract for building the table map wizard's dependency container.
 */
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.TableMapSetupWizard.Bootstrap
{
    public interface ITableMapSetupContainer
    {
        GenericContainerBuilder Bootstrap();
    }
}
