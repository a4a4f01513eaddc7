using PRIDALIN.FabLink.VFLCommunication;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>E39 object services: attributes (such as a strip map) asked of the host or of FabLink.</summary>
    public interface ISecsGemUsingFablinkObjectService
    {
        void InitializeSecsGemUsingFablinkObjectService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        Task<string> GetAttributesFromHostAsync(string objId, CancellationToken cancellationToken);
        Task<string> GetAttributesFromFabLinkAsync(string objectType, string objId, string attributeName, CancellationToken cancellationToken);
    }
}
