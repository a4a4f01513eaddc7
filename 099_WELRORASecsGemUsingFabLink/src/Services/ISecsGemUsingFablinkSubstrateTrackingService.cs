/*
 * Declares the E90 substrate-tracking contract: one initializer takes the host communication
 * object and the SECS/GEM implementation, and each reporting method runs asynchronously and yields
 * a bool.
 */
using PRIDALIN.FabLink.VFLCommunication;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>E90 substrate tracking: substrate id reads and moves reported to the host.</summary>
    public interface ISecsGemUsingFablinkSubstrateTrackingService
    {
        void InitializeSecsGemUsingFablinkSubstrateTrackingService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        Task<bool> RemoveSubstrateAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Only the id read carries data, a substrate id and a slot number; the three move methods
        /// and the removal take no substrate argument.
        /// </summary>
        Task<bool> SubstrateIdReadAsync(string substrateId, int slotNumber, CancellationToken cancellationToken);
        Task<bool> SubstrateMovesFromCarrierToEquipmentAsync(CancellationToken cancellationToken);
        Task<bool> SubstrateMovesFromEquipmentToEquipmentAsync(CancellationToken cancellationToken);
        Task<bool> SubstrateMovesFromEquipmentToCarrierAsync(CancellationToken cancellationToken);
    }
}
