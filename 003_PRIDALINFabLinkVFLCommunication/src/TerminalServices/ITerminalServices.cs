/*
 * Defines the task-based terminal messaging interface, kept out of COM. It also defines the
 * acknowledge code enum, which the COM layer uses too.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices
{
    [ComVisible(false)]
    public interface ITerminalServices
    {
        Task<TerminalMessageReply> SendTerminalMessage(TerminalMessageRequest request);
        Task RecognizeTerminalMessage(TerminalMessageRecognition request);

        /// <summary>
        /// Регистрирует обработчик входящих широковещательных сообщений.
        /// </summary>
        /// <param name="handler">Обработчик входящих сообщений.</param>
        void Register(Func<BroadcastRequest, Task<BroadcastReply>> handler);
        /// <summary>
        /// Unlike the broadcast overload, this handler serves requests for the given terminal id.
        /// </summary>
        void Register(Int16 terminalId, Func<TerminalMessageRequest, Task<TerminalMessageReply>> handler);
    }

    [ComVisible(true)]
    [Guid("80A1B749-00E2-4910-881B-0A35400EB050")]
    public enum TerminalMessageAcknowledgeCode
    {
        /// <summary>
        /// Values are 0, 1, 2 by order; the aliases below reuse them, so Ok equals Accepted.
        /// </summary>
        Accepted,
        WillNotBeDisplayed,
        InvalidTerminal,

        // Names of the same codes in newer FabLink versions.
        Ok = Accepted,
        InvalidText = WillNotBeDisplayed,
        TerminalIdUnknown = InvalidTerminal,
    }
}
