/*
 * Base for managers that exchange XML text with a host interface through an IMessageProvider. The
 * constructor registers for TToTool messages and passes each one to the derived handler. Any
 * exception the handler throws goes back to the host as an ErrorReply. Outgoing traffic is either
 * a one-way send wrapped in TToHost or a request that waits for a reply. Serializers are cached
 * per type, and data ids come from a shared interlocked counter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.API.Internal;
using PRIDALIN.FabLink.API.Internal.Messages;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using PRIDALIN.FabLink.VFLCommunication.Messaging;

namespace PRIDALIN.FabLink.API.Internal
{
	internal abstract class ManagerBase< TToHost, TToTool > where TToHost : ManagerMessageBase, new() where TToTool : ManagerMessageBase, new()
	{
		private readonly IMessageProvider messageProvider;
		/// <summary>
		/// Keyed by type alone. The root element name counts only when a type's serializer is first
		/// created, so a later call for the same T with another name gets the first serializer.
		/// </summary>
		private readonly ConcurrentDictionary< Type, IXmlSerializer > serializers = new ConcurrentDictionary< Type, IXmlSerializer >();
		private int currentDataId;
		/// <summary>
		/// Holds the send tasks still running. UpdateTaskMonitor replaces the whole list rather
		/// than changing it in place.
		/// </summary>
		private List< Task > runningTasks = new List< Task >();

		protected ManagerBase( IMessageProvider messageProvider, ILoggingMessages loggingMessages, GEM300.Common.IPersistentStorage persistentStorage )
		{
			this.messageProvider = messageProvider;
			LoggingMessages = loggingMessages;
			PersistentStorage = persistentStorage;

			// Only the exception message text reaches the host. The ErrorReply send is handed to
			// the task monitor and not awaited.
			messageProvider.Register< TToTool >(
				received =>
				{
					try
					{
						OnMessageFromHostInterface( received );
					}
					catch ( Exception exception )
					{
						UpdateTaskMonitor( this.messageProvider.SendAsync( new ErrorReply { ErrorMessage = exception.Message } ) );
					}
				} );

			// GetType() gives the runtime type, so the log module is the derived manager's full
			// name.
			LogModule = GetType().FullName;
		}

		protected ILoggingMessages LoggingMessages { get; }

		protected string LogModule { get; }

		protected GEM300.Common.IPersistentStorage PersistentStorage { get; }

		protected static XmlReaderWrapper CreateXmlReader( string message )
		{
			var stringReader = new System.IO.StringReader( message );
			var xmlReader = new XmlReaderWrapper(
				XmlReader.Create(
					stringReader,
					new XmlReaderSettings
					{
						IgnoreWhitespace = true, IgnoreComments = true
					} ),
				stringReader );

			// The first Read moves onto the first node. If that node is the XML declaration, a
			// second Read moves past it, so callers receive a reader already on the next node,
			// normally the root element.
			xmlReader.XmlReader.Read();
			// Skip xml declaration
			if ( xmlReader.XmlReader.Name == "xml" )
			{
				xmlReader.XmlReader.Read();
			}
			return xmlReader;
		}

		protected abstract void OnMessageFromHostInterface( IMessageReceived< TToTool > messageHandle );

		protected Task SendAsync( string message )
		{
			LoggingMessages.WriteMessage( LogModule, LoggingSeverity.Debug, "Send to Host Interface: {0}", message );

			return messageProvider.SendAsync( new TToHost { Message = message } );
		}

		protected Task SendReplyAsync< T >( T response ) where T : new()
		{
			// Uses the serializer with the root element "Reply".
			var message = GetXmlSerializer< T >( "Reply" ).Serialize( response );
			return SendAsync( message );
		}

		protected async Task< TReply > RequestAsync< TRequest, TReply >( TRequest request, CancellationToken cancellationToken ) where TRequest : RequestBase, new()
			where TReply : new()
		{
			var serializer = GetXmlSerializer< TRequest >( "Request" );
			var deserializer = GetXmlSerializer< TReply >( "Reply" );

			var message = serializer.Serialize( request );
			LoggingMessages.WriteMessage( LogModule, LoggingSeverity.Debug, "sending request: {0}", message );
			// The linked token cancels on whichever comes first: the caller's token or 60 seconds.
			using ( var tokenSource = CancellationTokenSource.CreateLinkedTokenSource( cancellationToken, new CancellationTokenSource( TimeSpan.FromSeconds( 60 ) ).Token ) )
			{
				// The request name from GetName travels beside the XML. Only the Message text of
				// the reply is kept and deserialized with the root element "Reply".
				var response = ( await messageProvider.RequestAsync< TToHost, TToTool >(
					new TToHost
					{
						Message = message, RequestName = request.GetName()
					}, tokenSource.Token ) ).Reply.Message;

				LoggingMessages.WriteMessage( LogModule, LoggingSeverity.Debug, "response received: {0}", response );
				return deserializer.Deserialize( response );
			}
		}

		protected IXmlSerializer< T > GetXmlSerializer< T >( string rootElementName ) where T : new()
		{
			return (IXmlSerializer< T >)serializers.GetOrAdd( typeof(T), type => new TypedXmlSerializer< T >( rootElementName ) );
		}

		protected uint GetNextDataId()
		{
			// Interlocked, so concurrent callers never get the same id; as a uint it wraps to 0
			// after uint.MaxValue.
			return unchecked( (uint)Interlocked.Increment( ref currentDataId ) );
		}

		protected void UpdateTaskMonitor( Task task )
		{
			// Drops completed tasks and appends the new one. For example, with tasks A (done) and
			// B (running), adding C leaves [B, C].
			runningTasks = runningTasks.Where( x => !x.IsCompleted ).Concat( new[]
			{
				task
			} ).ToList();
		}

		/// <summary>
		/// Keeps the StringReader alongside the XmlReader so that both are released by a single
		/// Dispose.
		/// </summary>
		public sealed class XmlReaderWrapper : IDisposable
		{
			readonly System.IO.StringReader stringReader;

			public XmlReaderWrapper( XmlReader xmlReader, System.IO.StringReader stringReader )
			{
				this.stringReader = stringReader;
				XmlReader = xmlReader;
			}

			public XmlReader XmlReader { get; }

			public void Dispose()
			{
				stringReader.Dispose();
				XmlReader.Dispose();
			}
		}
	}
}
