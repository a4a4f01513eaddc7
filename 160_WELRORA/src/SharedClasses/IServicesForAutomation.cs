using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Tester services used by automation entries: leadframe handling, the heated cleaner and the
    /// digital outputs of every IO provider, addressed by provider name.
    /// </summary>
    public interface IServicesForAutomation
    {
        ILeadframeLoader LeadframeLoader { get; }
        ILeadframeLoadingAlgorithm LeadframeLoadingAlgorithm { get; set; }
        IHeatedCleaner HeatedCleaner { get; }
        List<string> GetAllDigitalIOProviders();
        List<IDigitalOutput> GetDigitalOutputs(string providerName);
        void SetOutput(string providerName, int index, bool value);
    }
}
