/*
 * Declares the equipment-side link: data coming from the other side arrives through the typed
 * events, and outgoing data leaves through the Send and Request methods. Open takes a port number,
 * which Port then reports, and IsConnectedChanged signals changes in IsConnected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIDALIN.FabLink.VFLCommunication.Messaging;
namespace PRIDALIN.FabLink.VFLCommunication {
    /// <summary>
    /// Hidden from COM, unlike the neighbouring enums and interfaces; its generic events and List
    /// parameters are types COM interop cannot expose.
    /// </summary>
    [ComVisible(false)]
    public interface IEquipmentCommunication {
        event EventHandler<ConstantsEventArgs> ConstantsReceived;
        event EventHandler<VariablesEventArgs> VariablesReceived;
        event EventHandler<SECSEventsEventArgs> EventsReceived;
        event EventHandler<AlarmsEventArgs> AlarmsReceived;
        event EventHandler<CommandAckEventArgs> RemoteCommandAckReceived;
        event EventHandler<ControlInformationEventArgs> ControlInformationReceived;
        event EventHandler<ConnectionStatusEventArgs> IsConnectedChanged;
        event EventHandler<LogMessage> ExceptionLoggingInformation;
        event EventHandler<EventArgs> InitResponseReceived;
        [Obsolete("Please the use the ProcessProgramDirectoryReply message with SendCustomMessage")]
        event EventHandler<PPM_EPPDEventArgs> ProcessProgramDirectoryReceived;
        event EventHandler<CollectionEventArgs> CollectionEventReceived;
        event EventHandler<CustomMessageEventArgs> CustomMessageReceived;
        
        bool IsConnected { get; }
        int CommunicationTimeout { get; set; }
        IMessageProvider MessageProvider { get; }
        int Port { get; }
        

        /// <summary>
        /// The overload with maxReceivedMessageSize adds an upper bound on the size of incoming
        /// messages; the other overload takes only the port.
        /// </summary>
        bool Open(int port, uint maxReceivedMessageSize);
        bool Open(int port);

        bool SendConstants(List<EquipmentConstant> constants);

        bool SendRemoteCommand(RemoteCommand command);

        void SendStatusInformation(StatusInformation info);
        void SendInitRequest();

        [Obsolete("Please the use the ProcessProgramDirectoryRequest message with SendCustomMessage")]
        void RequestProcessProgramDirectory();

        bool SendCustomMessage(string messageContent);
    }
}
