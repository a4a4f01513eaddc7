/*
 * Carries one custom message text to the server. EquipmentEndpoint.ProcessRequest hands Process
 * the current channel through Call, where a communication failure closes the connection.
 */
using System;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendCustomMessageRequest : IServiceRequest
    {
        private readonly string messageContent;

        public SendCustomMessageRequest(string messageContent)
        {
            this.messageContent = messageContent;
        }

        public void Process(IHostInterfaceContract service)
        {
            if (service == null)
            {
                // A null service throws ArgumentNullException, which Call rethrows without closing
                // the connection.
                throw new ArgumentNullException("service");
            }
            service.SendCustomMessage(messageContent);
        }
    }
}
