using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
 
namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
	/// <summary>
	/// Interface for data transfer providing messages with metadata for
	/// unidirectional transfer and bidirectional request/reply transfer.
	/// </summary>
	[ComVisible(false)]
	public interface IMessageProvider
	{
		#region properties

		/// <summary>
		/// Gets or sets the default timeout for waiting
		/// on a reply for a request.
		/// </summary>
		/// <value>The timeout.</value>
		TimeSpan? Timeout { get; set; }

		#endregion //properties

		#region methods

		/// <summary>
		/// Register message types.
		/// </summary>
		/// <param name="types">The message types.</param>
		void AddMessageTypes(IEnumerable<Type> types);

		/// <summary>
		/// Sends a message async and one way.
		/// </summary>
		/// <typeparam name="TMessage">The type of source message.</typeparam>
		/// <param name="message">The instance of source message.</param>
		/// <returns>A Task for further synchronization and error handling</returns>
		Task SendAsync<TMessage>(TMessage message) where TMessage : class, new();

		/// <summary>
		/// Sends a reply message async and one way.
		/// </summary>
		/// <typeparam name="TRequest">The type of request that reply belongs to.</typeparam>
		/// <typeparam name="TReply">The type of reply.</typeparam>
		/// <param name="receivedRequest">The received request.</param>
		/// <param name="reply">The reply.</param>
		/// <returns>A Task for further synchronization and error handling</returns>
		Task SendReplyAsync<TRequest, TReply>(IMessageReceived<TRequest> receivedRequest,  TReply reply)
			where TRequest : class where TReply : class, new();

		/// <summary>
		/// Sends a request async and bidirectional with timeout as defined in <see cref="Timeout"/>.
		/// Bidirectional means that it awaits a reply in fixed time or until a cancellation occurs,
		/// invoked by timeout.
		/// </summary>
		/// <typeparam name="TRequest">The type of request message.</typeparam>
		/// <typeparam name="TReply">The type of reply message.</typeparam>
		/// <param name="request">The request message.</param>
		/// <returns>The returning task anytime contains the reply message,
		/// or an exception object in case of error or explain cancellation.</returns>
		/// <exception cref="OperationCanceledException"/>
		Task<IMessageReceived<TRequest, TReply>> RequestAsync<TRequest, TReply>(TRequest request)
			where TRequest : class where TReply : class, new();

		/// <summary>
		/// Sends a request async and bidirectional with token for cancellation and internal timeout as defined in
		/// <see cref="Timeout"/> in case of token is null.
		/// Bidirectional means that it awaits a reply in fixed time or until cancellation occurs.
		/// </summary>
		/// <typeparam name="TRequest">The type of request message.</typeparam>
		/// <typeparam name="TReply">The type of reply message.</typeparam>
		/// <param name="request">The request.</param>
		/// <param name="token">The token.</param>
		/// <returns>The returning task.</returns>
		/// <exception cref="OperationCanceledException"/>
		Task<IMessageReceived<TRequest, TReply>> RequestAsync<TRequest, TReply>(TRequest request, CancellationToken token)
			where TRequest : class where TReply : class, new();

		/// <summary>
		/// Register the specified callback for message call event.
		/// </summary>
		/// <typeparam name="TMessage">The message type to register.</typeparam>
		/// <param name="callback">The callback method to be invoked</param>
		void Register<TMessage>(Action<IMessageReceived<TMessage>> callback) where TMessage : class, new();


		/// <summary>
		/// Unregister the specified callback from message call event.
		/// </summary>
		/// <typeparam name="TMessage">The message type to unregister.</typeparam>
		/// <param name="callback">The callback to unregister.</param>
		void Unregister<TMessage>(Action<IMessageReceived<TMessage>> callback) where TMessage : class, new();

		/// <summary>
		/// Register the specified callback for error call event.
		/// </summary>
		/// <param name="callback">The callback method to be invoked</param>
		void RegisterForError(Action<Exception> callback);


		/// <summary>
		/// Unregister the specified callback from error call event.
		/// </summary>
		/// <param name="callback">The callback to unregister.</param>
		void UnregisterForError(Action<Exception> callback);

		#endregion //methods
	}
}
