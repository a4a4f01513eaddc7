/*
 * Sends one message as an unsolicited Event and completes a TaskCompletionSource<bool> with true
 * after SendMessage returns. If building, serializing or sending throws, the task is faulted with
 * that exception instead.
 */
using System;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing {
  internal class SendTaskProcessor<TMessage> : IActionProcessor {
    private readonly TMessage message;
    private readonly IProcessingSupporter supporter;
    private readonly TaskCompletionSource<bool> task;

    public SendTaskProcessor(TMessage message, IProcessingSupporter supporter, TaskCompletionSource<bool> task) {
      this.message = message;
      this.supporter = supporter;
      this.task = task;
    }

    public void Process() {
      try {

        // Each Process call draws an id through DataIdGenerator.GetNext with the "Event" key and
        // keeps no record of it.
        var transmitMessage = new Message {
                                  Type = "Event",
                                  DataId = DataIdGenerator.GetNext("Event"),
                                  Content = message
        };

        // The serializer is chosen by the static type TMessage, not by the runtime type of
        // message.
        var serializer = this.supporter.SerializationProvider.GetSerializer(typeof(TMessage));

        var serializedMessage = transmitMessage.Serialize(serializer);
        this.supporter.TransportLayer.SendMessage(serializedMessage);
        task.SetResult(true);

      }
      catch (Exception ex) {
        task.SetException(new InvalidOperationException("The Send operation was not successfull. Please check if you message is serializable", ex));
      }
    }
  }
}
