/*
 * Creates a fresh container builder on each call and registers the wizard's two services by
 * interface and its two view models by class. All four are registered as single instances with
 * interceptors enabled.
 */
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.TableMapSetupWizard.Services;
using WELRORA.TableMapSetupWizard.ViewModels;

namespace WELRORA.TableMapSetupWizard.Bootstrap
{
    public class TableMapSetupContainer : ITableMapSetupContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            GenericContainerBuilder tableMapSetup = new GenericContainerBuilder();
            tableMapSetup.RegisterEnabledInterfaceInterceptorForSingleInstanceService<TableMapSetupService, ITableMapSetupService>();
            tableMapSetup.RegisterEnabledInterfaceInterceptorForSingleInstanceService<TableMapWizardService, ITableMapWizardService>();
            // View models are registered by their concrete class, so they are resolved by their
            // own type and not through an interface.
            tableMapSetup.RegisterEnabledClassInterceptorForSingleInstanceClass<ViewModelTableMapWizard>();
            tableMapSetup.RegisterEnabledClassInterceptorForSingleInstanceClass<ViewModelTableMapAlignment>();

            return tableMapSetup;
        }
    }
}
