/*
 * Declares the COM surface for terminal messaging. One dispatch interface sends, acknowledges and
 * recognizes terminal messages. A dual interface carries the events back. A factory builds an
 * ITerminalServices over a communication client for one terminal id.
 */
using System.Runtime.InteropServices;
using PRIDALIN.FabLink.VFLCommunication.TerminalServices;
using PRIDALIN.FabLink.VFLCommunication;

namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices.COM
{
    /// <summary>
    /// Each delegate matches one event method of ITerminalServicesEvents with the same parameters,
    /// such as MessageReceivedHandler for TerminalMessageReceived.
    /// </summary>
    public delegate void MessageReceivedHandler(string text);
    public delegate void BroadcastMessageReceivedHandler(string text);
    public delegate void MessageAcknowledgedHandler(TerminalMessageAcknowledgeCode acknowledgeCode);
    public delegate void ErrorHandler(string message);

    /// <summary>
    /// COM clients find these interfaces by Guid, so changing a Guid leaves registered clients
    /// unable to bind.
    /// </summary>
    [ComVisible(true)]
    [Guid("D1B21B2C-5059-48D3-98DD-2B245083E5D5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITerminalServices
    {
        [DispId(1)]
        void SendTerminalMessage(string text);

        [DispId(2)]
        void AcknowledgeTerminalMessage(TerminalMessageAcknowledgeCode acknowledgeCode);

        [DispId(3)]
        void RecognizeTerminalMessage();
    }

    [ComVisible(true)]
    [Guid("B38314C2-6727-4C58-9A3B-3C710B0CC435")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITerminalServicesEvents
    {
        [DispId(1)]
        void TerminalMessageReceived(string text);

        [DispId(2)]
        void BroadcastMessageReceived(string text);

        [DispId(3)]
        void TerminalMessageAcknowledged(TerminalMessageAcknowledgeCode acknowledgeCode);

        /// <summary>
        /// Late-bound clients call by DispId number, so 1 to 3 and 1000 must stay fixed.
        /// </summary>
        [DispId(1000)]
        void ErrorOccurred(string message);
    }

    [ComVisible(true)]
    [Guid("0213AB6A-1916-44CE-890E-D6E897A261A8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITerminalServicesFactory
    {
        ITerminalServices Create(IVFLCommunicationClient communication, short terminalId);
    }
}
