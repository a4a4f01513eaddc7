/*
 * Sends one request message for a request-reply exchange identified by dataId. Process registers
 * the reply types, wraps and serializes the request, starts the reply timeout and sends. It never
 * completes the task on success and only faults it when a step throws.
 */
using System;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing {
  internal class RequestReplyActionProcessor<TRequest, TReply> : IActionProcessor{
    /// <summary>
    /// Identifies this exchange: it is sent as the message DataId and used to drop the pending
    /// request on failure.
    /// </summary>
    private readonly uint dataId;
    private readonly MessageHandler<TRequest,TReply> replyCallback;
    private readonly TRequest request;
    private readonly IProcessingSupporter supporter;
    private readonly TaskCompletionSource<IMessageReceived<TRequest, TReply>> task;
    
    public RequestReplyActionProcessor(TRequest request, IProcessingSupporter supporter, TaskCompletionSource<IMessageReceived<TRequest, TReply>> task, MessageHandler<TRequest, TReply> replyCallback, uint dataId){
      this.request = request;
      this.supporter = supporter;
      this.task = task;
      this.replyCallback = replyCallback;
      this.dataId = dataId;
    }

    public void Process() {
      try {
        // Both TReply and ErrorReply are registered before anything is sent.
        supporter.SerializationProvider.AddContentTypes(new[]{typeof(TReply), typeof(ErrorReply)}, true);
        var message = new Message
        {
            Type = "Request",
            DataId = this.dataId,
            Content = request
        };

        var serializer = this.supporter.SerializationProvider.GetSerializer(typeof(TRequest));
        var serializedMessage = message.Serialize(serializer);

        //Start timeout calculation before sending the message and therefor avoid a 
        // race condition between send and start calculation
        this.replyCallback.StartTimeoutCalculation();

        this.supporter.TransportLayer.SendMessage(serializedMessage);

      } catch (Exception ex) {
        // On failure the pending entry for this dataId is dropped before the task is faulted, with
        // the cause as inner exception.
        this.supporter.RemovePendingRequest(this.dataId);
        task.SetException(new InvalidOperationException("The Send operation was not successful. Please check if you message is serializable", ex));
      }
    }
  }
}
