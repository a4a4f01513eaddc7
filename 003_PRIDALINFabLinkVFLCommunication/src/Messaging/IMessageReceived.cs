using System.Linq;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
	/// <summary>
	/// Interface for message reception holding the unidirectional received data.
	/// This interface is for transfer messages only. Messages holding request
	/// reply transfer shall derive from <see cref="IMessageReceived{TRequest,TReply}"/> to
	/// differentiate the message types.
	/// </summary>
	/// <typeparam name="TMessage">The type of message.</typeparam>
	[ComVisible(false)]
	public interface IMessageReceived<out TMessage> : IMessageTransfer
	{
		#region properties

		/// <summary>
		/// Gets the message.
		/// </summary>
		/// <value>The message.</value>
		TMessage Message { get; }

		#endregion //properties
	}

	/// <summary>
	/// Interface for message transfer holding the request and the reply message on reception.
	/// This interface redeems additional type checking when dealing with request/reply message
	/// transfers.
	/// </summary>
	/// <typeparam name="TRequest">The type of initial request.</typeparam>
	/// <typeparam name="TReply">The type of reply.</typeparam>
	[ComVisible(false)]
	public interface IMessageReceived<out TRequest, out TReply> : IMessageTransfer
	{
		#region properties

		/// <summary>
		/// Gets the initial request.
		/// </summary>
		/// <value>The request.</value>
		TRequest Request { get; }

		/// <summary>
		/// Gets the reply.
		/// </summary>
		/// <value>The reply.</value>
		TReply Reply { get; }

		#endregion //properties
	}
}
