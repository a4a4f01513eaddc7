/*
 * Defines the EventArgs types of the communication events: equipment constants, a remote command,
 * the connection status, a custom message text, a remote command acknowledge, a collection event
 * with its variables, alarms, control information and a log text. Each takes its data in the
 * constructor and exposes it only through a get-only property.
 */
namespace PRIDALIN.FabLink.VFLCommunication
{
    using System;
    using System.Collections.Generic;

    // Event data of the client (IHostInterfaceCommunication) and server (IEquipmentCommunication)
    // events. Each keeps what it is given by reference.

    public class ConstantsEventArgs : EventArgs, IConstantsEventArgs
    {
        public ConstantsEventArgs(IEnumerable<EquipmentConstant> constants)
        {
            // Unlike the other types, the data is wrapped: ECs is a new EquipmentConstantList
            // built from the constants, not the enumerable itself.
            ECs = new EquipmentConstantList(constants);
        }

        public EquipmentConstantList ECs { get; }
    }

    public class CommandEventArgs : EventArgs, ICommandEventArgs
    {
        public CommandEventArgs(RemoteCommand command)
        {
            RCMD = command;
        }

        public RemoteCommand RCMD { get; }
    }

    public class ConnectionStatusEventArgs : EventArgs, IConnectionStatusEventArgs
    {
        public ConnectionStatusEventArgs(bool connected)
        {
            // EquipmentEndpoint raises this from its IsConnected setter, only when the value
            // flips: true after Open and false after Close.
            BConnectionStatus = connected;
        }

        public bool BConnectionStatus { get; }
    }

    public class CustomMessageEventArgs : EventArgs, ICustomMessageEventArgs
    {
        public CustomMessageEventArgs(string messageContent)
        {
            MessageContent = messageContent;
        }

        public string MessageContent { get; }
    }

    public class CommandAckEventArgs : EventArgs
    {
        public CommandAckEventArgs(RemoteCommandACK acknowledge)
        {
            Acknowledge = acknowledge;
        }

        public RemoteCommandACK Acknowledge { get; }
    }

    public class CollectionEventArgs : EventArgs
    {
        public CollectionEventArgs(string eventName, IEnumerable<Variable> variables)
        {
            CENAME = eventName;
            // A lazy query passed as variables is stored unevaluated and runs again on each
            // enumeration of Variables.
            Variables = variables;
        }

        public string CENAME { get; }

        public IEnumerable<Variable> Variables { get; }
    }

    public class AlarmsEventArgs : EventArgs
    {
        public AlarmsEventArgs(List<Alarm> alarms)
        {
            Alarms = alarms;
        }

        public List<Alarm> Alarms { get; }
    }

    public class ControlInformationEventArgs : EventArgs
    {
        public ControlInformationEventArgs(ControlInformation info)
        {
            Info = info;
        }

        public ControlInformation Info { get; }
    }

    /// <summary>A text reported through the ExceptionLoggingInformation events.</summary>
    public class LogMessage : EventArgs, ILogMessage
    {
        public LogMessage(string message)
        {
            // EquipmentEndpoint builds one from each error text it logs and raises it through
            // LogMessageChanged.
            SLogMessage = message;
        }

        public string SLogMessage { get; }
    }
}
