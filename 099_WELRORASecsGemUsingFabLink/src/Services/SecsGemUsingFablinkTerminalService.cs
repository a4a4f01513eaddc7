/*
 * Connects the host interface's terminal services to the shared SecsGemImplUsingFabLink object.
 * InitializeSecsGemUsingFablinkProcessProgramManagementService must run first: it stores that
 * object and registers handlers for terminal messages sent to its terminal id and for broadcasts.
 * Incoming host text is saved as the last host message. Outgoing text and recognitions use the
 * same terminal id.
 */
using PRIDALIN.FabLink.VFLCommunication;
using PRIDALIN.FabLink.VFLCommunication.TerminalServices;
using System;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.SecsGemUsingFabLink.Models;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    public class SecsGemUsingFablinkTerminalService : ISecsGemUsingFablinkTerminalService
    {
        ITerminalServices _terminalServices;
        SecsGemImplUsingFabLink _secsGemImplUsingFabLink;

        public void InitializeSecsGemUsingFablinkProcessProgramManagementService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink)
        {
            _secsGemImplUsingFabLink = secsGemImplUsingFabLink;
            // With a null host interface nothing is registered and _terminalServices stays
            // unassigned, yet SendMessage and the recognition handler both use it.
            if (hostInterfaceCommunication != null)
            {
                _terminalServices = hostInterfaceCommunication.GetTerminalServices();
                _terminalServices.Register(_secsGemImplUsingFabLink._terminalId, OnTerminalMessageReceived);
                _terminalServices.Register(OnBroadcastReceived);
            }
        }

        /// <summary>
        /// Sends a recognition under the configured terminal id when the sender raises this
        /// handler.
        /// </summary>
        protected virtual async void OnButtonRecognitionClicked(object sender, EventArgs args)
        {
            await _terminalServices.RecognizeTerminalMessage(new TerminalMessageRecognition(_secsGemImplUsingFabLink._terminalId)).ConfigureAwait(false);
        }

        protected virtual async Task<TerminalMessageReply> OnTerminalMessageReceived(TerminalMessageRequest request)
        {
            return await Task.Factory.StartNew(() =>
            {
                // A request for terminal 2 when the configured id is 1 gets TerminalIdUnknown, and
                // the stored host message is not changed.
                if (request.TerminalId != _secsGemImplUsingFabLink._terminalId)
                {
                    return new TerminalMessageReply(TerminalMessageAcknowledgeCode.TerminalIdUnknown);
                }

                // Null or empty text falls through to InvalidText, so LastMessageFromHost keeps
                // its previous value.
                if (!string.IsNullOrEmpty(request.Text))
                {
                    _secsGemImplUsingFabLink.LastMessageFromHost = request.Text;
                    return new TerminalMessageReply(TerminalMessageAcknowledgeCode.Ok);
                }

                return new TerminalMessageReply(TerminalMessageAcknowledgeCode.InvalidText);
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        protected virtual async Task<BroadcastReply> OnBroadcastReceived(BroadcastRequest request)
        {
            // Every broadcast is acknowledged Ok without reading its content.
            return await Task.Factory.StartNew(() =>
            {
                return new BroadcastReply(TerminalMessageAcknowledgeCode.Ok);
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        public async Task<TerminalMessageAcknowledgeCode> SendMessage(string message)
        {
            // Only the host's acknowledge code is passed back to the caller; the rest of the reply
            // is dropped.
            var reply = await _terminalServices.SendTerminalMessage(new TerminalMessageRequest(_secsGemImplUsingFabLink._terminalId, message)).ConfigureAwait(false);
            return reply.AcknowledgeCode;
        }
    }
}
