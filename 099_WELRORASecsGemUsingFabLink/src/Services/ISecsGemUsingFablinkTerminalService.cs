/*
 * Declares the terminal-message contract: an initializer that takes the host communication and the
 * SECS/GEM implementation, and an asynchronous send of one text.
 */
using PRIDALIN.FabLink.VFLCommunication;
using PRIDALIN.FabLink.VFLCommunication.TerminalServices;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>S10 terminal messages between the host and the operator.</summary>
    public interface ISecsGemUsingFablinkTerminalService
    {
        void InitializeSecsGemUsingFablinkProcessProgramManagementService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink);
        /// <summary>
        /// Yields the host's acknowledge code rather than a bool.
        /// </summary>
        Task<TerminalMessageAcknowledgeCode> SendMessage(string message);
    }
}
