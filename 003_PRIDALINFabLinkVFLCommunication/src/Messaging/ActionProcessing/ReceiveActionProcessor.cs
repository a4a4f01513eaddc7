/*
 * Handles one raw string received from the transport. It logs the string, deserializes it into a
 * Message with a serializer that covers the registered receiving types, and routes the result. A
 * message whose DataId matches a pending request goes to that request's handler, and a reply with
 * no match is only logged as a warning. Requests and events go to the handler registered for their
 * content's runtime type. Outcomes are reported through the supplied TaskCompletionSource, and
 * ReceivedMessage is set only when a receive handler throws, so the caller can answer the sender
 * with an error reply.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PRIDALIN.Core.IO;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing
{
    internal class ReceiveActionProcessor : IActionProcessor
    {
        private readonly string message;

        private readonly IProcessingSupporter supporter;

        /// <summary>
        /// After the first log line, each path through Process completes this task once, with true
        /// or with an exception, instead of throwing to the caller.
        /// </summary>
        private readonly TaskCompletionSource<bool> task;

        private readonly ILoggingMessages loggingMessages;

        private readonly string loggerIdentity;

        public ReceiveActionProcessor(
            string message,
            IProcessingSupporter supporter,
            TaskCompletionSource<bool> task,
            ILoggingMessages loggingMessages,
            string loggerIdentity)
        {
            // A blank string cannot be deserialized, so it is rejected while the processor is
            // being built, before anything is queued.
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException(
                    $"{nameof(message)} may not be empty, null or white space only.",
                    nameof(message));
            }

            if (supporter == null)
            {
                throw new ArgumentNullException(nameof(supporter));
            }

            if (loggingMessages == null)
            {
                throw new ArgumentNullException(nameof(loggingMessages));
            }
            
            this.message = message;
            this.supporter = supporter;
            this.task = task;
            this.loggingMessages = loggingMessages;
            this.loggerIdentity = loggerIdentity;
        }

        public Message ReceivedMessage
        {
            get;
            private set;
        }

        public void Process()
        {
            loggingMessages.WriteMessage(
                loggerIdentity,
                LoggingSeverity.Verbose,
                "Received from Host Interface: {0}",
                message);

            Message receivedMessage;
            try
            {
                // The serializer covers every type the serialization provider knows, not only the
                // keys of ReceivingTypes, so the Content element can be read into any of them.
                XmlSerializer serializer =
                    supporter.SerializationProvider.GetSerializer(supporter.ReceivingTypes.Keys);
                receivedMessage = Message.Deserialize(serializer, message);
            }
            catch (Exception exception)
            {
                // A deserialization failure leaves ReceivedMessage null, so the caller reports the
                // error but sends no error reply.
                string errorMessage =
                    $"The serialization of a received message failed. Please check if your messages are serializable. The received string was {message}";
                task.SetException(new InvalidOperationException(errorMessage, exception));
                return;
            }

            try
            {
                // TryRemove both finds and unregisters the waiting request, so a reply is
                // delivered to its handler at most once; a second message with the same DataId
                // falls through to the later branches.
                if (supporter.PendingRequest.TryRemove(receivedMessage.DataId, out var handler))
                {
                    // Received a reply/reply error
                    handler.ProcessReceivedMessage(receivedMessage);
                    task.SetResult(true);
                }
                else if (receivedMessage.Type == "Reply" || receivedMessage.Type == "ReplyError")
                {
                    // Reply or reply error without pending request
                    loggingMessages.WriteMessage(
                        loggerIdentity,
                        LoggingSeverity.Warning,
                        "Received {0} without pending request: {1}",
                        receivedMessage.Type,
                        message);
                    task.SetResult(true);
                }
                else if (receivedMessage.Type == "Request" || receivedMessage.Type == "Event")
                {
                    // On false, TryReceiveMessage has already faulted the task, so no result is
                    // set here.
                    if (TryReceiveMessage(receivedMessage))
                    {
                        // New event or request
                        task.SetResult(true);
                    }
                }
                else
                {
                    // Any other Type value is accepted and ignored.
                    task.SetResult(true);
                }
            }
            catch (Exception exception)
            {
                // Failures in a reply handler end here with ReceivedMessage still null, so no
                // error reply is sent for them.
                task.SetException(
                    new InvalidOperationException(
                        "An unexpected exception occurred. Please check the callstack",
                        exception));
            }
        }

        private bool TryReceiveMessage(Message receivedMessage)
        {
            // Without content there is no runtime type to look a handler up by.
            if (receivedMessage.Content == null)
            {
                // No content => Just an acknowledge => Nobody wants to know that :-D
                return true;
            }

            Type contentType = receivedMessage.Content.GetType();

            // The lookup uses the exact runtime type, so a handler registered for a base type is
            // not found for a derived content type.
            if (!supporter.ReceivingTypes.TryGetValue(contentType, out MessageHandler handler))
            {
                // No handler registered
                return true;
            }

            try
            {
                handler.ProcessReceivedMessage(receivedMessage);
            }
            catch (TargetInvocationException invocationException)
            {
                // ReceivedMessage must be set before the task faults, because the caller's fault
                // continuation reads it to decide whether to send an error reply.
                ReceivedMessage = receivedMessage;
                task.SetException(invocationException.InnerException ?? invocationException);
                return false;
            }
            catch (Exception exception)
            {
                ReceivedMessage = receivedMessage;
                task.SetException(exception);
                return false;
            }

            return true;
        }
    }
}
