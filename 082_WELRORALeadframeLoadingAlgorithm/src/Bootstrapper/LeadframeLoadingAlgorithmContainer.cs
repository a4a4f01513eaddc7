/*
 * Builds a container for one workholder: the dialog service is registered in every case, then the
 * first workholder interface that matches picks the one ILoadingAlgorithmService implementation.
 */
using WELRORA.LeadframeLoadingAlgorithmService.Services;
using WELRORA.Mock.LeadframeWorkholder.ServiceUI;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;

namespace WELRORA.LeadframeLoadingAlgorithmService.Bootstrapper
{
    /// <summary>
    /// Registers the dialog service and the loading algorithm that fits the workholder: the mock,
    /// the auto-adjustable, the adjustable one, or else the fixed workholder's algorithm.
    /// </summary>
    internal class LeadframeLoadingAlgorithmContainer
    {
        /// <summary>
        /// The type tests run in order, so a workholder that implements several of the interfaces
        /// gets the earliest match; for example, a mock that also implements the auto-adjustable
        /// interface gets the mock algorithm.
        /// </summary>
        public GenericContainerBuilder Bootstrap(IWorkholderForLeadframes workholder)
        {
            var genericContainerBuilder = new GenericContainerBuilder();
            // Registered before the branch so the builder holds a dialog service whichever
            // algorithm is chosen.
            genericContainerBuilder.RegisterSingleInstanceService<DialogServiceUi, IDialogServiceUi>();
            if (workholder is IMockLeadframeWorkholderServiceUi)
            {
                genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<LoadingAlgorithmForMockWorkholder, ILoadingAlgorithmService>();
            }
            else if (workholder is IWorkholderForLeadframesAutoAdjustableServiceUi)
            {
                genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<LoadingAlgorithmForAutoAdjustableWorkholder, ILoadingAlgorithmService>();
            }
            else if (workholder is IWorkholderForLeadframesAdjustable)
            {
                genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<LoadingAlgorithmForAdjustableWorkholder, ILoadingAlgorithmService>();
            }
            else
            {
                // Fallback for any workholder that matches none of the three interfaces above,
                // including null, because an is-test on null is false.
                genericContainerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<LoadingAlgorithmForWorkholder, ILoadingAlgorithmService>();
            }
            return genericContainerBuilder;
        }
    }
}
