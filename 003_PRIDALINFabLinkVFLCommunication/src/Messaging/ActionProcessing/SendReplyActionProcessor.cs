/*
 * Sends one reply to a received request and reports the outcome through a
 * TaskCompletionSource<bool>. The reply reuses the request's Id as its DataId and is serialized
 * with the TReply serializer. The task gets true only after SendMessage returns; any exception
 * faults it instead.
 */
using System;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing {
  internal class SendReplyActionProcessor<TRequest, TReply> : IActionProcessor{
    private readonly TReply reply;
    private readonly IProcessingSupporter processingSupporter;
    private readonly TaskCompletionSource<bool> task;
    private readonly uint dataId;

    public SendReplyActionProcessor(IMessageReceived<TRequest> request,  TReply reply, IProcessingSupporter processingSupporter, TaskCompletionSource<bool> task) {
      this.reply = reply;
      this.processingSupporter = processingSupporter;
      this.task = task;
      // Only the request's Id is kept; it becomes the reply's DataId so that the reply matches its
      // request.
      dataId = request.Id;
    }

    public void Process() {
      try {           
        var message = new Message{
                                Type = "Reply",
                                DataId = dataId,
                                Content = reply
        };

        var serializer = this.processingSupporter.SerializationProvider.GetSerializer(typeof(TReply));
        var serializedMessage = message.Serialize(serializer);
        this.processingSupporter.TransportLayer.SendMessage(serializedMessage);
        task.SetResult(true);
      } catch (Exception ex) {
        task.SetException(new InvalidOperationException("The Send operation was not successfull. Please check if you message is serializable", ex));
      }
    }
  }
}
