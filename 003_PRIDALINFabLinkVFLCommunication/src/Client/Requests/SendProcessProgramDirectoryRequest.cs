/*
 * Carries the process program directory list to the server. EquipmentEndpoint.ProcessRequest hands
 * Process the current channel through Call, where a communication failure closes the connection.
 */
using System;
using PRIDALIN.FabLink.VFLCommunication.Server;

namespace PRIDALIN.FabLink.VFLCommunication.Client.Requests
{
    class SendProcessProgramDirectoryRequest : IServiceRequest
    {
        private readonly SemiValueList directory;

        public SendProcessProgramDirectoryRequest(SemiValueList directory)
        {
            this.directory = directory;
        }

        public void Process(IHostInterfaceContract service)
        {
            if (service == null)
            {
                // A null service throws ArgumentNullException, which Call rethrows without closing
                // the connection.
                throw new ArgumentNullException("service");
            }
            service.SendProcessProgramDirectory(directory);
        }
    }
}
