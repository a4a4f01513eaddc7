namespace PRIDALIN.FabLink.VFLCommunication.Server
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using PRIDALIN.FabLink.VFLCommunication.Client;
    using PRIDALIN.FabLink.VFLCommunication.Messaging;

    /// <summary>
    /// Proxy for the equipment endpoint
    /// </summary>
    internal class EquipmentEndpointProxy
    {
        private readonly IEquipmentContract proxy;

        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentEndpointProxy"/> class.
        /// </summary>
        /// <param name="equipment">
        /// The equipment.
        /// </param>
        public EquipmentEndpointProxy(IEquipmentContract equipment)
        {
            proxy = equipment;
            // A plain contract implementation is refused here; only objects that are also WCF
            // context channels are accepted.
            Channel = equipment as IContextChannel;
            if (Channel == null)
            {
                throw new InvalidCastException("Parameter equipment should inherit from System.ServiceModel.IContextChannel");
            }
        }

        /// <summary>
        /// Gets the context channel
        /// </summary>
        public IContextChannel Channel { get; private set; }

        /// <summary>
        /// Method to send constants to the equipment
        /// </summary>
        /// <param name="constants">Constants to be send</param>
        public void SendConstants(List<EquipmentConstant> constants)
        {
            proxy.SendEquipmentConstants(constants);
        }

        /// <summary>
        /// Method to send remote commands to the equipment
        /// </summary>
        /// <param name="cmd">Remote Command with parameter to be send</param>
        public void SendCommand(RemoteCommand cmd)
        {
            proxy.SendRemoteCommandRequest(cmd);
        }

        /// <summary>
        /// Method to send status information to the equipment
        /// </summary>
        /// <param name="info">Status information with status variables, datacollections, and statepatterns</param>
        public void SendStatusInformation(StatusInformation info)
        {
            proxy.SendStatusInformation(info);
        }

        /// <summary>
        /// Method to send a init request to the equipment
        /// </summary>
        public void SendInitRequest()
        {
            proxy.SendInitRequest();
        }

        /// <summary>
        /// Requests the process program directory.
        /// </summary>
        public void RequestProcessProgramDirectory()
        {
            proxy.SendProcessProgramDirectoryRequest();
        }

        /// <summary>
        /// Sends CustomMessage to equipment.
        /// </summary>
        public void SendCustomMessage(string messageContent)
        {
            proxy.SendCustomMessage(messageContent);
        }

        /// <summary>
        /// Method to send a pong response to the equipment
        /// </summary>
        public void Pong()
        {
            // Pong is sent only when this method is called; nothing in this class sends it on its
            // own.
            proxy.Pong();
        }
    }
}
