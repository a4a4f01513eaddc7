using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// COM only interface for VFLCommunication Client
    /// </summary>
    [ComVisible(true)]
    [Guid("1AAB13D5-2DDD-4790-82EB-C331B8EE5A09")]
    public interface IVFLCommunicationClientEvents
    {
        /// <summary>
        /// Occurs when constants are received.
        /// </summary>
        void ConstantsReceived(ConstantsEventArgs args);

        /// <summary>
        /// Occurs when Connection Status Changed event was received.
        /// </summary>
        void ConnectionStatusChanged(ConnectionStatusEventArgs args);

        /// <summary>
        /// Occurs when a command is received.
        /// </summary>
        void CommandReceived(CommandEventArgs args);

        /// <summary>
        /// Occurs when an init request is received.
        /// </summary>
        void InitRequestReceived();

        /// <summary>
        /// Occurs when status information are received.
        /// </summary>
        void StatusInformationReceived(StatusInformationEventArgs args);

        /// <summary>
        /// Occurs when the exception is logged.
        /// </summary>
        void ExceptionLoggingInformation(LogMessage message);

        /// <summary>
        /// Occurs when PPM requests EPPD sending.
        /// </summary>
        [System.Obsolete("Please use the event ProcessProgramsRequestReceived")]
        void PPM_EPPDRequestReceived();

        /// <summary>
        /// Carries no arguments; the answer is sent through SendProcessPrograms.
        /// </summary>
        void ProcessProgramsRequestReceived();

        /// <summary>
        /// Raised for strings arriving through the custom message contract.
        /// </summary>
        void CustomMessageReceived(CustomMessageEventArgs args);
    }

}
