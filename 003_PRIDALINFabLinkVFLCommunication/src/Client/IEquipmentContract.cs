using System.ServiceModel;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.VFLCommunication.Client
{
    /// <summary>
    /// Contract interface for Equipment Constant Transfer.
    /// </summary>
    internal interface IEquipmentContract
    {
        /// <summary>
        /// A one way contract for Equipment Constant transfer.
        /// </summary>
        /// <param name="constants">The data containing the constants.</param>
        [OperationContract(IsOneWay=true)]
        void SendEquipmentConstants(List<EquipmentConstant> constants);

        /// <summary>
        /// Sends a remote command request to the EAP 
        /// for delegation to the equipment.
        /// </summary>
        /// <param name="command">The remote command.</param>
        [OperationContract(IsOneWay = true)]
        void SendRemoteCommandRequest(RemoteCommand command);

        /// <summary>
        /// Sends a status information update to the EAP.
        /// </summary>
        /// <param name="info">The current status information.</param>
        [OperationContract(IsOneWay = true)]
        void SendStatusInformation(StatusInformation info);

        /// <summary>
        /// Sends an init Request.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendInitRequest();

        /// <summary>
        /// Sends an ProcessProgramDirectoryRequest.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendProcessProgramDirectoryRequest();

        /// <summary>
        /// One-way, so the caller gets no result or fault back from the receiver.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendCustomMessage(string messageContent);

        /// <summary>
        /// Answers a Ping command.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Pong();
    }
}
