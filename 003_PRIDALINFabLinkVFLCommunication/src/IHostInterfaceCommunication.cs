/*
 * Declares the .NET-only host interface communication surface: events for incoming constants,
 * commands, status information, connection changes, init and custom messages, plus send methods
 * that each report a bool result. Most send methods take an optional syncCall flag that defaults
 * to false. Open comes in two overloads, and Shutdown ends the session.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIDALIN.FabLink.VFLCommunication.Messaging;
using PRIDALIN.Core.IO;
using System;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Kept out of COM; IVFLCommunicationClient offers similar members with COM list wrapper types
    /// instead of List and IEnumerable.
    /// </summary>
    [ComVisible(false)]
    public interface IHostInterfaceCommunication
    {
        event EventHandler<ConstantsEventArgs> ConstantsReceived;
        event EventHandler<EventArgs> InitRequestReceived;

        event EventHandler<CommandEventArgs> CommandReceived;
        event EventHandler<StatusInformationEventArgs> StatusInformationReceived;
        event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
        [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
        event EventHandler<EventArgs> PPM_EPPDRequestReceived;
        [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
        event EventHandler<EventArgs> ProcessProgramsRequestReceived;
        event EventHandler<CustomMessageEventArgs> CustomMessageReceived;

        /// <summary>
        /// Gives access to the typed message layer with request/reply and callback registration,
        /// alongside the fixed send methods below.
        /// </summary>
        IMessageProvider MessageProvider { get; }

        ILoggingMessages Logger { get; }

        bool Open(string address, int port, uint maxReceivedMessageSize);

        /// <summary>
        /// Unlike the other overload, this one leaves the maximum received message size to the
        /// implementation.
        /// </summary>
        bool Open(string address, int port);

        bool SendConstants(List<EquipmentConstant> equipmentConstants, bool syncCall = false);

        bool SendVariables(List<Variable> variables, bool syncCall = false);

        /// <summary>
        /// Sends one named event together with its data, whereas SendEvents sends a list of event
        /// names only.
        /// </summary>
        bool SendEvent(string eventName, IEnumerable<Variable> eventData, bool syncCall = false);

        bool SendEvents(List<string> events, bool syncCall = false);

        bool SendAlarms(List<Alarm> alarms, bool syncCall = false);

        [Obsolete("Please use the method SendCommandAcknowledge")]
        bool SendCommandACK(RemoteCommandACK acknowledge, bool syncCall = false);
        /// <summary>
        /// Same parameters as the obsolete SendCommandACK, so callers switch by renaming the call.
        /// </summary>
        bool SendCommandAcknowledge(RemoteCommandACK acknowledge, bool syncCall = false);

        bool SendControlInformation(ControlInformation controlInformation, bool syncCall = false);

        /// <summary>
        /// Answers InitRequestReceived; unlike the other send methods it has no syncCall flag.
        /// </summary>
        bool SendInitResponse();

        [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
        bool PPM_SendEPPD(SemiValueList valueList, bool syncCall = false);

        [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
        bool SendProcessPrograms(SemiValueList valueList, bool syncCall = false);

        bool SendCustomMessage(string messageContent, bool syncCall = false);

        void Shutdown();
    }
}
