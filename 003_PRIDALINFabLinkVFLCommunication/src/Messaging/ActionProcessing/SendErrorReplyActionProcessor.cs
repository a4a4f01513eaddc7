/*
 * Sends one ReplyError message that answers an earlier request. The ErrorReply is wrapped in a
 * Message that reuses the request's DataId, serialized with a serializer that covers ErrorReply,
 * and handed to the transport layer. Success or any failure along the way is reported through the
 * supplied task rather than thrown from Process.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing
{
    internal class SendErrorReplyActionProcessor : IActionProcessor
    {
        private readonly IProcessingSupporter processingSupporter;

        private readonly TaskCompletionSource<bool> task;

        private readonly ErrorReply reply;

        private readonly uint dataId;

        public SendErrorReplyActionProcessor(
            Message relatedRequest,
            ErrorReply reply,
            IProcessingSupporter processingSupporter,
            TaskCompletionSource<bool> task)
        {
            this.processingSupporter = processingSupporter;
            this.reply = reply;
            // Only the request's DataId is kept, because it is what lets the sender match this
            // error to its pending request.
            this.dataId = relatedRequest.DataId;
            this.task = task;
        }

        public void Process()
        {
            try
            {
                Message message = new Message
                {
                    Type = "ReplyError",
                    DataId = this.dataId,
                    Content = reply,
                };

                // GetSerializer adds ErrorReply to the provider's shared content types on first
                // use, which can rebuild the cached serializer at that point.
                XmlSerializer serializer = processingSupporter.SerializationProvider.GetSerializer(typeof(ErrorReply));
                string sendMessage = message.Serialize(serializer);

                processingSupporter.TransportLayer.SendMessage(sendMessage);

                task.SetResult(true);
            }
            catch (Exception exception)
            {
                task.SetException(
                    new InvalidOperationException(
                        "The Send operation was not successfull. Please check if you message is serializable",
                        exception));
            }
        }
    }
}
