using System;
using System.Linq;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Terminal
{
    /// <summary>
    /// Interface that is implemented if behavior wants to exchange terminal messages with host.
    /// </summary>
    public interface ITerminalServices
    {
        /// <summary>
        /// Sends a message to the host. This message is acknowledged by host with Ack. 
        /// </summary>
        /// <param name="message">The message</param>
        void SendTerminalMessageToHost(string message);

        /// <summary>
        /// Called when terminal message was received from host.
        /// </summary>
        void AcknowledgeMessageRecognition();

        /// <summary>
        /// Raised when terminal display is requested
        /// </summary>
        event EventHandler<TerminalDisplayEventArgs> TerminalDisplayEvent;
    }
}
