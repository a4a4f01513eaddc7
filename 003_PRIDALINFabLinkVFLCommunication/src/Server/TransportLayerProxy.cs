namespace PRIDALIN.FabLink.VFLCommunication.Server
{
    using System;
    using PRIDALIN.FabLink.VFLCommunication.Messaging;

    /// <summary>
    /// Transport layer proxy to decouple the message provider from the current transport layer
    /// </summary>
    internal class TransportLayerProxy : ITransportLayer
    {
        private ITransportLayer realTransportLayer;

        /// <summary>
        /// this event is raised when the Transport layer received a new message
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// this event is raised when the connection has been closed
        /// </summary>
        public event EventHandler ConnectionClosed;

        /// <summary>
        /// this method has to be used to send messages via the current transport layer
        /// </summary>
        /// <param name="message">the message, which should send</param>
        public void SendMessage(string message)
        {
            // With no transport set yet, messages are silently dropped.
            if (realTransportLayer == null)
            {
                return;
            }

            realTransportLayer.SendMessage(message);
        }

        /// <summary>
        /// Sets the current transport layer
        /// </summary>
        /// <param name="newRealTransportLayer">the new transport layer</param>
        public void SetRealObject(ITransportLayer newRealTransportLayer)
        {
            if (newRealTransportLayer == null)
            {
                throw new ArgumentNullException("newRealTransportLayer");
            }

            if (realTransportLayer != null)
            {
                realTransportLayer.MessageReceived -= OnRealMessageReceived;
                realTransportLayer.ConnectionClosed -= OnRealConnectionClosed;
            }

            realTransportLayer = newRealTransportLayer;
            // Handlers attached to a previous transport are removed before the new one is attached.
            realTransportLayer.MessageReceived += OnRealMessageReceived;
            realTransportLayer.ConnectionClosed += OnRealConnectionClosed;
        }

        private void OnRealMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            MessageReceived?.Invoke(sender, args);
        }

        private void OnRealConnectionClosed(object sender, EventArgs args)
        {
            ConnectionClosed?.Invoke(sender, args);
        }
    }
}
