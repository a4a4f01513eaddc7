using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.VFLCommunication.Messaging;

namespace PRIDALIN.FabLink.VFLCommunication.TerminalServices
{
	/// <summary>Terminal Services Function Interface class.</summary>
	/// <remarks>
	/// The Terminal Services Function supports the transfer of short messages among entities in the factory.
	/// 
	/// The Send message can be sent by any client (host-to-host, host-to-equipment, equipment-to-host, and
	/// equipment-to-equipment) to efficiently transfer short text messages, without requiring the use of a
	/// traditional service, such as FTP. Messages are limited to displayable characters from the ISO 8859/1
	/// character set (ASCII + Special Characters) because the messages can be sent to a terminal (e.g., pendant)
	/// provided by the equipment vendor. Once the communication is established per SEMI E4, this capability is
	/// quick and easy.
	/// </remarks>
	public class TerminalServices : ITerminalServices, IDisposable
	{
		private const string LoggerIdentity = "VFLCommClient.TerminalServices";

		private readonly IMessageProvider messageProvider;
		private readonly ILoggingMessages logger;

		private bool isDisposed;

		private Func<BroadcastRequest, Task<BroadcastReply>> broadcastHandler;
		private readonly Dictionary<short, Func<TerminalMessageRequest, Task<TerminalMessageReply>>> terminalMessageHandlers =
			new Dictionary<short, Func<TerminalMessageRequest, Task<TerminalMessageReply>>>();

		/// <summary>Initializes the TerminalServices object. The specified message provider is used to send and
		/// receive data over the defined protocoll.</summary>
		/// <param name="messageProvider">The message provider to use for binary transfers.</param>
		/// <param name="logger">The logger to write messages to.</param>
		public TerminalServices(IMessageProvider messageProvider, ILoggingMessages logger)
		{
			if (messageProvider == null)
			{
				throw new ArgumentNullException(nameof(messageProvider));
			}
			this.messageProvider = messageProvider;
			// Stored without a null check; every LogInfo and LogError call dereferences it, so a
			// null logger fails at the first log line rather than here.
			this.logger = logger;
		}

		/// <summary>Register a handler method to delegate arriving broadcast messages (S10,F9 Broadcast).</summary>
		/// <param name="handler">The handler method to delegate arriving messages to</param>
		/// <exception cref="ObjectDisposedException">if the method is called after calling Dispose()</exception>
		/// <remarks>Due to the way the underlying protocol works, broadcast messages will always be reconstructed
		/// as a UTF8 string from the received bytes. If you need to parse any non-text data from the received
		/// bytes, you should use the message transfer layer instead of this function interface.
		/// 
		/// Only one handler can receive broadcasts. If you register a new handler, the previous one is silently
		/// replaced.
		/// </remarks>
		public void Register(Func<BroadcastRequest, Task<BroadcastReply>> handler)
		{
			ThrowIfDisposed();

			if (handler == null)
			{
				throw new ArgumentNullException(nameof(handler));
			}

			// Runs on every call, so a second broadcast registration calls the provider's Register
			// again with the same callback; only the stored handler field is replaced.
			messageProvider.Register<BroadcastRequest>(OnBroadcastRequestReceived);
			broadcastHandler = handler;

			LogInfo($"Registered handler for {nameof(BroadcastRequest)} (S10F9 Broadcast)");
		}

		/// <summary>Register a handler method to delegate arriving terminal messages (S10,F1 Terminal Request,
		/// S10,F3 Terminal Request Acknowledge).</summary>
		/// <param name="terminalId">The terminal ID the handler is responsible for</param>
		/// <param name="handler">The handler method to delegate arriving messages to</param>
		/// <exception cref="ObjectDisposedException">if the method is called after calling Dispose()</exception>
		/// <remarks>Due to the way the underlying protocol works, terminal messages will always be reconstructed
		/// as a UTF8 string from the received bytes. If you need to parse any non-text data from the received
		/// bytes, you should use the message transfer layer instead of this function interface.
		/// 
		/// Only one handler can receive a particular type of message. If you register a new
		/// handler, the previous one is silently replaced.
		/// </remarks>
		public void Register(short terminalId, Func<TerminalMessageRequest, Task<TerminalMessageReply>> handler)
		{
			ThrowIfDisposed();

			if (handler == null)
			{
				throw new ArgumentNullException(nameof(handler));
			}

			// The provider registration is done once, when the first terminal ID is added, so
			// repeated Register calls for other IDs never add a second provider callback.
			if (!terminalMessageHandlers.Any())
			{
				messageProvider.Register<TerminalMessageRequest>(OnTerminalMessageRequestReceived);
			}
			// Indexer assignment replaces an existing handler for the same terminal ID instead of
			// throwing on a duplicate key.
			terminalMessageHandlers[terminalId] = handler;

			LogInfo($"Registered handler for {nameof(TerminalMessageRequest)} for Terminal ID '{terminalId}' " +
				$"(S10F1 Terminal Request)");
		}

		/// <summary>Sends a terminal message (S10,F1 Terminal Request, S10,F3 Terminal Request Acknowledge).</summary>
		/// <param name="request">The terminal message request</param>
		/// <returns>A task providing the reply</returns>
		/// <exception cref="ObjectDisposedException">if the method is called after calling Dispose()</exception>
		public async Task<TerminalMessageReply> SendTerminalMessage(TerminalMessageRequest request)
		{
			ThrowIfDisposed();

			LogInfo($"Sending {nameof(TerminalMessageRequest)} (S10F1 Terminal Request) for TerminalId " +
				$"'{request?.TerminalId.ToString() ?? "<null>"}'");

			// A null request is not rejected here; it is handed on to the provider. The log line
			// above tolerates null only so that logging cannot throw.
			var receivedMessage = await messageProvider.RequestAsync<TerminalMessageRequest, TerminalMessageReply>(request)
				.ConfigureAwait(false);
			// Provider-level errors become exceptions here, so callers only ever see a successful
			// reply or a faulted task.
			receivedMessage.ThrowIfHasError();

			return receivedMessage.Reply;
		}

		/// <summary>Sends a terminal message recognition (S6,F11 Event Report Send (ERS)).</summary>
		/// <param name="request">The terminal message recognition request</param>
		/// <returns>A task that completes once the message has been sent</returns>
		/// <exception cref="ObjectDisposedException">if the method is called after calling Dispose()</exception>
		public async Task RecognizeTerminalMessage(TerminalMessageRecognition request)
		{
			ThrowIfDisposed();

			LogInfo($"Sending {nameof(TerminalMessageRecognition)} (S6,F11 Event Report Send (ERS)) for TerminalId " +
				$"'{request?.TerminalId.ToString() ?? "<null>"}'");

			await messageProvider.SendAsync(request).ConfigureAwait(false);
		}

		/// <inheritdoc />
		public void Dispose()
		{
			if (isDisposed)
			{
				return;
			}

			// Set before the unregistering so that any message arriving during Dispose is dropped
			// by the handlers' isDisposed checks.
			isDisposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Disposes the managed or unmanaged objects owned by this object.</summary>
		/// <param name="disposing">
		/// If true, the object is currently disposed explicitely; if false, the object is being reclaimed by the
		/// garbage collector.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unregisters only what was registered; a null broadcast handler or an empty
				// dictionary means the provider never got that callback.
				if (broadcastHandler != null)
				{
					messageProvider.Unregister<BroadcastRequest>(OnBroadcastRequestReceived);
					broadcastHandler = null;
				}

				if (terminalMessageHandlers.Any())
				{
					messageProvider.Unregister<TerminalMessageRequest>(OnTerminalMessageRequestReceived);
					terminalMessageHandlers.Clear();
				}
			}
		}

		#region Implementation

		private void OnBroadcastRequestReceived(IMessageReceived<BroadcastRequest> receivedRequest)
		{
			if (receivedRequest == null)
			{
				throw new ArgumentNullException(nameof(receivedRequest));
			}

			LogInfo($"Received {nameof(BroadcastRequest)} (S10F9 Broadcast) with message text " +
				$"'{receivedRequest.Message?.Text}'");

			// Checked after logging, so a broadcast arriving after Dispose is still logged but
			// never reaches the handler and gets no reply.
			if (isDisposed)
			{
				return;
			}

			if (receivedRequest.HasError)
			{
				LogError($"The received request '{nameof(BroadcastRequest)}' had an error and could not be processed.");
				return;
			}

			// The reply goes out only when the handler's task finishes; if that task faults or is
			// cancelled, the error is logged and the reply says the text will not be displayed.
			broadcastHandler(receivedRequest.Message)
				.ContinueWith(resultTask =>
				{
					if (resultTask.IsFaulted || resultTask.IsCanceled)
					{
						LogError($"The handler for '{nameof(BroadcastRequest)}' failed: " +
							$"{resultTask.Exception?.GetBaseException().Message ?? "cancelled"}");
						messageProvider.SendReplyAsync(receivedRequest,
							new BroadcastReply(TerminalMessageAcknowledgeCode.WillNotBeDisplayed));
						return;
					}
					messageProvider.SendReplyAsync(receivedRequest, resultTask.Result);
				});
		}

		private void OnTerminalMessageRequestReceived(IMessageReceived<TerminalMessageRequest> receivedRequest)
		{
			if (receivedRequest == null)
			{
				throw new ArgumentNullException(nameof(receivedRequest));
			}

			if (isDisposed)
			{
				return;
			}

			if (receivedRequest.HasError)
			{
				LogError($"The received request '{nameof(TerminalMessageRequest)}' had an error and could not be processed.");
				return;
			}

			// Checked after the error flag because a message with an error may have no body; the
			// handler lookup below needs TerminalId.
			if (receivedRequest.Message == null)
			{
				throw new ArgumentException(nameof(receivedRequest));
			}

			LogInfo($"Received {nameof(TerminalMessageRequest)} (S10F1 Terminal Request) for terminal ID " +
				$"'{receivedRequest.Message?.TerminalId}' with message text '{receivedRequest.Message?.Text}'");

			terminalMessageHandlers.TryGetValue(receivedRequest.Message.TerminalId,
				out Func<TerminalMessageRequest, Task<TerminalMessageReply>> handler);
			// An unregistered terminal ID is answered directly with InvalidTerminal, so the sender
			// always gets a reply even when no handler matches.
			if (handler == null)
			{
				// Invalid terminal ID emit error
				messageProvider.SendReplyAsync(receivedRequest,
					new TerminalMessageReply(TerminalMessageAcknowledgeCode.InvalidTerminal));
			}
			else
			{
				handler(receivedRequest.Message).ContinueWith(resultTask =>
				{
					if (resultTask.IsFaulted || resultTask.IsCanceled)
					{
						LogError($"The handler for '{nameof(TerminalMessageRequest)}' failed: " +
							$"{resultTask.Exception?.GetBaseException().Message ?? "cancelled"}");
						messageProvider.SendReplyAsync(receivedRequest,
							new TerminalMessageReply(TerminalMessageAcknowledgeCode.WillNotBeDisplayed));
						return;
					}
					messageProvider.SendReplyAsync(receivedRequest, resultTask.Result);
				});
			}
		}

		/// <summary>
		/// Guards every public entry point except Dispose, which is idempotent.
		/// </summary>
		private void ThrowIfDisposed()
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException(nameof(TerminalServices));
			}
		}

		private void LogInfo(string message) =>
			logger.WriteMessage(LoggerIdentity, LoggingSeverity.Trace, message);
		private void LogError(string message) =>
			logger.WriteMessage(LoggerIdentity, LoggingSeverity.Error, message);

		#endregion
	}
}
