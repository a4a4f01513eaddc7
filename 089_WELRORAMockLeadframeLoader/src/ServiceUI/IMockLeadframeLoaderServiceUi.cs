using WELRORA.LeadframeLoadingAlgorithmService.ServiceUI;
using WELRORA.Mock.LeadframeLoader.Interfaces;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.LeadframeLoader.ServiceUI
{
    /// <summary>
    /// The mock leadframe loader as the main window resolves it (ServiceIds.MockLeadframeLoader) and
    /// injects it into the tester as its leadframe loader.
    /// </summary>
    public interface IMockLeadframeLoaderServiceUi : ILeadframeLoader, IMockLeadframeLoader
    {
        void Initialize(IMainLoggerInterceptor logger, ILeadframeLoadingAlgorithmServiceUi leadframeLoadingAlgorithm, ILoadport loadport, ITester bondTester, ISecsGemUsingFablinkServiceUI secsGemUsingFablink);
    }
}
