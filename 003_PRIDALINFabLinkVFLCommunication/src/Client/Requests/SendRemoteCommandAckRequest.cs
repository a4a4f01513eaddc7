/*
 * Request that holds one remote command acknowledgement and passes it to the host interface's
 * SendRemoteCommandAck.
 */
using System;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendRemoteCommandAckRequest : IServiceRequest
    {
        private readonly RemoteCommandACK acknowledge;
        
        public SendRemoteCommandAckRequest(RemoteCommandACK ack)
        {
            this.acknowledge = ack;
        }
        public void Process(IHostInterfaceContract service)
        {
            // A null service throws ArgumentNullException before anything is sent.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            service.SendRemoteCommandAck(acknowledge);
        }
    }
}
