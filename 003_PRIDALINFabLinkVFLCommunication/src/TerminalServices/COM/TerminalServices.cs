using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices.COM
{
	/// <summary>
	/// Represents the COM counterpart of the Terminal Services Protocol
	/// </summary>
	[ComVisible(true)]
	[Guid("C01FAE92-1B17-40A0-B293-9801EB479CF2")]
	[ProgId("PRIDALIN.FabLink.VFLCommunication.TerminalServices.COM.TerminalServices")]
	[ComSourceInterfaces(typeof(ITerminalServicesEvents))]
	public class TerminalServices : ITerminalServices
	{
		private readonly short terminalId;

		private readonly object lockObject = new object();
		private TaskCompletionSource<TerminalMessageReply> s10F3CompletionSource = null;
		private TaskCompletionSource<BroadcastReply> s10F9CompletionSource = null;

		/// <summary>
		/// Creates a new TerminalServices instance
		/// </summary>
		/// <param name="communicationClient">The communication client to use (a host communication client)</param>
		/// <param name="terminalId">The terminal id of the terminal</param>
		/// <remarks>
		/// Due to the usage of this string handling inside the terminal messages, I decided to make them not parametric
		/// but constant. This way, the caller will be exposed to the fact that only this terminal ID can be used with
		/// this host.
		/// </remarks>
		public TerminalServices(IVFLCommunicationClient communicationClient, short terminalId)
		{
			// Assigned before the null check; it has no effect if the check throws.
			this.terminalId = terminalId;

			if (communicationClient == null)
			{
				throw new ArgumentNullException(nameof(communicationClient));
			}

			// Encapsulate the communication client via its interface
			var interfaceCommunicationClient = (IHostInterfaceCommunication)communicationClient;
			// The cast throws InvalidCastException if the client does not also implement
			// IHostInterfaceCommunication.
			TerminalServicesInterface = new VFLCommunication.TerminalServices.TerminalServices(
				interfaceCommunicationClient.MessageProvider, interfaceCommunicationClient.Logger);

			// Subscribes in the constructor, so host messages can arrive before a COM client has
			// attached to the events; those messages wait for AcknowledgeTerminalMessage.
			SubscribeToHostRequests();
		}

		/// <inheritdoc />
		public event MessageReceivedHandler TerminalMessageReceived;

		/// <inheritdoc />
		public event BroadcastMessageReceivedHandler BroadcastMessageReceived;

		/// <inheritdoc />
		public event MessageAcknowledgedHandler TerminalMessageAcknowledged;

		/// <inheritdoc />
		public event ErrorHandler ErrorOccurred;

		internal VFLCommunication.TerminalServices.ITerminalServices TerminalServicesInterface { get; set; }

		/// <inheritdoc />
		public void SendTerminalMessage(string text)
		{
			if (text == null)
			{
				ErrorOccurred?.Invoke($"Text is null");
				return;
			}

			TerminalServicesInterface
				.SendTerminalMessage(new TerminalMessageRequest(terminalId, text))
				.ContinueWith(task =>
				{
					// Cancelled tasks fall through with no event, so the COM client hears nothing
					// in that case.
					switch (task.Status)
					{
						case TaskStatus.RanToCompletion:
							TerminalMessageAcknowledged?.Invoke(task.Result.AcknowledgeCode);
							break;
						case TaskStatus.Faulted:
							ErrorOccurred?.Invoke(task.Exception.GetInnermostException().Message);
							break;
					}
				});
		}

		/// <inheritdoc />
		public void AcknowledgeTerminalMessage(TerminalMessageAcknowledgeCode acknowledgeCode)
		{
			lock (lockObject)
			{
				// Pending S10F3 requests share one source and are answered together, and so do
				// pending S10F9 requests.
				if (s10F3CompletionSource == null && s10F9CompletionSource == null)
				{
					ErrorOccurred?.Invoke($"No unacknowledged message from the host exists (no S10F3 or S10F9 from host)");
					return;
				}

				// One call answers both a pending terminal message and a pending broadcast with
				// the same code.
				if (s10F3CompletionSource != null)
				{
					s10F3CompletionSource.SetResult(new TerminalMessageReply(acknowledgeCode));
					s10F3CompletionSource = null;
				}
				if (s10F9CompletionSource != null)
				{
					s10F9CompletionSource.SetResult(new BroadcastReply(acknowledgeCode));
					s10F9CompletionSource = null;
				}
			}
		}
		
		/// <inheritdoc />
		public void RecognizeTerminalMessage()
		{
			TerminalServicesInterface.RecognizeTerminalMessage(
					new TerminalMessageRecognition(terminalId))
				.ContinueWith(task =>
				{
					// Invoked only on fault because of OnlyOnFaulted, so task.Exception is never
					// null here.
					ErrorOccurred?.Invoke(task.Exception.GetInnermostException().Message);
				}, TaskContinuationOptions.OnlyOnFaulted);
		}

		private void SubscribeToHostRequests()
		{
			TerminalServicesInterface.Register(terminalId, OnMessageReceived);
			TerminalServicesInterface.Register(OnBroadcastMessageReceived);
		}

		private Task<TerminalMessageReply> OnMessageReceived(TerminalMessageRequest request)
		{
			Task<TerminalMessageReply> task;
			lock (lockObject)
			{
				// The task is taken inside the lock so that an acknowledgement on another thread
				// cannot clear the field before it is read.
				if (s10F3CompletionSource == null)
				{
					s10F3CompletionSource = new TaskCompletionSource<TerminalMessageReply>();
				}
				task = s10F3CompletionSource.Task;

			}

			// Call event handler outside lock
			TerminalMessageReceived?.Invoke(request.Text);

			return task;
		}

		private Task<BroadcastReply> OnBroadcastMessageReceived(BroadcastRequest request)
		{
			Task<BroadcastReply> task;
			lock (lockObject)
			{
				if (s10F9CompletionSource == null)
				{
					s10F9CompletionSource = new TaskCompletionSource<BroadcastReply>();
				}
				task = s10F9CompletionSource.Task;
			}

			// Call event handler outside lock
			BroadcastMessageReceived?.Invoke(request.Text);

			return task;
		}
	}
}
