using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Public layer interface for the VFL
    /// communication client side service.
    /// </summary>
    [ComVisible(true)]
    [Guid("F5C507AA-43FB-4CB7-8067-FB46AC2A8DA9")]
    public interface IVFLCommunicationClient : IDisposable
    {
        /// <summary>
        /// Occurs when Equipment Constants received.
        /// </summary>
        event ConstantsEventEventHandler ConstantsReceived;

        /// <summary>
        /// Occurs when Remote Command received.
        /// </summary>
        event CommandEventEventHandler CommandReceived;

        /// <summary>
        /// Occurs when the connection status is changed.
        /// </summary>
        event ConnectionStatusEventHandler ConnectionStatusChanged;

        /// <summary>
        /// Occurs when the exception is logged.
        /// </summary>
        [Obsolete("Please use ConnectionStatusChanged to identify broken connection.")]
        event LogMessageEventHandler ExceptionLoggingInformation;

        /// <summary>
        /// Occurs when Init request was received.
        /// </summary>
        event InitRequestReceivedHandler InitRequestReceived;

        /// <summary>
        /// Occurs when Status Information received.
        /// </summary>
        event StatusInformationEventHandler StatusInformationReceived;

        /// <summary>
        /// Occurs when PPM requests are received from server...
        /// </summary>
        [Obsolete("Please use the event ProcessProgramsRequestReceived.")]
        event PPM_EPPDRequestReceivedHandler PPM_EPPDRequestReceived;
        /// <summary>
        /// Has no Obsolete mark here, though its delegate type is marked obsolete.
        /// </summary>
        event ProcessProgramsRequestReceivedHandler ProcessProgramsRequestReceived;
        event CustomMessageReceivedHandler CustomMessageReceived;

        /// <summary>
        /// Opens the communication client and the proxy channel.
        /// </summary>
        /// <param name="address">The remoting address.</param>
        /// <param name="port">The remoting port.</param>
        /// <param name="maxReceivedMessageSize">The maximum received message size</param>
        /// <returns><c>true</c> if the communication client successfully opened; otherwise <c>false</c>.</returns>
        bool Open(string address, int port, uint maxReceivedMessageSize);

        /// <summary>
        /// Shuts down this client.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Sends equipment constants to the SEMI Host.
        /// </summary>
        /// <param name="constants">The constants.</param>
        bool SendConstants(EquipmentConstantList constants, bool syncCall);

        /// <summary>
        /// Sends variables to the SEMI Host.
        /// </summary>
        /// <param name="variables">The variables.</param>
        /// <param name="syncCall">if set to <c>true</c> [sync call].</param>
        /// <returns>true if success; false if an error occurs</returns>
        bool SendVariables(VariableList variables, bool syncCall);

        /// <summary>
        /// Sends events to the SEMI Host.
        /// </summary>
        /// <param name="events">The events.</param>
        /// <param name="syncCall">if set to <c>true</c> [sync call].</param>
        /// <returns>true if success; false if an error occurs</returns>
        bool SendEvents(EventNameList events, bool syncCall);

        /// <summary>
        /// Sends one named event together with its report variables, unlike SendEvents, which sends
        /// names only.
        /// </summary>
        bool SendEvent(string eventName, VariableList eventData, bool syncCall);

        /// <summary>
        /// Sends alarms to the SEMI Host.
        /// </summary>
        /// <param name="alarms">The alarms.</param>
        /// <param name="syncCall">if set to <c>true</c> [sync call].</param>
        /// <returns>true if success; false if an error occurs</returns>
        bool SendAlarms(AlarmList alarms, bool syncCall);

        /// <summary>
        /// Sends a command acknowledge.
        /// </summary>
        /// <param name="commandAck">The commandACK.</param>
        /// <param name="syncCall">if set to <c>true</c> [sync call].</param>
        /// <returns>true if success; false if an error occurs</returns>
        [Obsolete("Please use the method SendCommandAcknowledge")]
        bool SendCommandACK(RemoteCommandACK commandAck, bool syncCall);
        /// <summary>
        /// Same role as the obsolete SendCommandACK; new callers should use this one.
        /// </summary>
        bool SendCommandAcknowledge(RemoteCommandACK commandAck, bool syncCall);

        /// <summary>
        /// Sends the control information to the SEMI Host.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="syncCall">if set to <c>true</c> [sync call].</param>
        /// <returns>true if success; false if an error occurs</returns>
        bool SendControlInformation(ControlInformation info, bool syncCall);

        /// <summary>
        /// Sends the init response message
        /// as response to a SEMI Host Init Request.
        /// </summary>
        bool SendInitResponse();

        /// <summary>
        /// Sends data as response on a SEMI Host 
        /// PPM ExternalProcessProgramDirectory Request
        /// </summary>
        /// <param name="data">Data to send</param>
        /// <param name="syncCall">if set to <c>true</c> [sync call].</param>
        /// <returns>true if success; false if an error occurs</returns>
        [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
        bool PPM_SendEPPD(SemiValueList data, bool syncCall);

        /// <summary>
        /// Sends the process programs.
        /// </summary>
        /// <param name="valueList">The value list.</param>
        /// <param name="syncCall">if set to <c>true</c> [sync call].</param>
        /// <returns></returns>
        [Obsolete("Please the use corresponding methods with the messages ProcessProgramDirectoryRequest and ProcessProgramDirectoryReply in the IProcessProgramManagementinterface.")]
        bool SendProcessPrograms(SemiValueList valueList, bool syncCall = false);

        /// <summary>
        /// messageContent goes to the host as a plain string; its format is agreed between the two
        /// ends.
        /// </summary>
        bool SendCustomMessage(string messageContent, bool syncCall = false);
    }
}
