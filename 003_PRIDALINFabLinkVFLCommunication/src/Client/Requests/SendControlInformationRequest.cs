/*
 * Carries control information to the server. EquipmentEndpoint.ProcessRequest hands Process the
 * current channel through Call, where a communication failure closes the connection.
 */
using System;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendControlInformationRequest : IServiceRequest
    {
        private readonly ControlInformation info;

        public SendControlInformationRequest(ControlInformation info)
        {
            this.info = info;
        }

        public void Process(IHostInterfaceContract service)
        {
            // A null service throws ArgumentNullException, which Call rethrows without closing the
            // connection.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            service.SendControlInformation(info);
        }
    }
}
