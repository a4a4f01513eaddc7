using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>
    /// The remote host the loaders and the tester see (strip maps, loader access mode, connection
    /// enable, SPC export of results), carried over the SECS/GEM services.
    /// </summary>
    public interface ISecsGemUsingFablinkWaferLoaderRemoteHostService : IRemoteHostWithStripMapAndSecsGemControlInformation, ISPCDataExport
    {
        void InitializeSecsGemUsingFablinkWaferLoaderRemoteHostService(
            ISecsGemUsingFablinkCommunicationClientService secsGemUsingFablinkCommunicationClientService,
            ISecsGemUsingFablinkObjectService secsGemUsingFablinkObjectService,
            ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService,
            ISubstrateMapServiceUI substrateMapServiceUI,
            SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        void InjectMapVariableNameToFieldNameService(IMapVariableNameToFieldNameServiceUI mapservice);
    }
}
