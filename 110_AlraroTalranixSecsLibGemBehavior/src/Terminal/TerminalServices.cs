/*
 * Handles terminal display requests from the host. PostSecsMessage dispatches each open
 * transaction by stream and function, and S10F3 and S10F5 bodies are unpacked into a
 * TerminalDisplayEventArgs. NewTerminalMessageEvent is then raised so handlers can set Result, and
 * the matching acknowledge is attached as the secondary and posted through the MessageHandler
 * given to SetMessageHandler. Malformed bodies get an illegal-data reply; any other message gets
 * an unrecognized-function reply.
 */
using System;

using Alraro.Logger;

using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Data.Messages;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Terminal
{
	public class TerminalServices : IMessageConsumer
	{
		#region Public
		public TerminalServices()
		{
			logger = LogManager.GetInstance().CreateLogger("TerminalServices");
			logger.Debug("Create terminal services module");
		}
		#endregion

		#region Protected

		public event EventHandler<TerminalDisplayEventArgs> NewTerminalMessageEvent;
		protected virtual void OnNewTerminalMessageEvent(TerminalDisplayEventArgs e)
		{
			if (NewTerminalMessageEvent != null)
			{
				NewTerminalMessageEvent(this, e);
			}
		}
		#endregion

		#region IMessageConsumer Members

		public void SetMessageHandler(MessageHandler handler)
		{
			_messageHandler = handler;
		}

		public void PostSecsMessage(Transaction transaction)
		{
			ProcessMessage(transaction);
		}

		public MessageIdentifier GetIdentifier()
		{
			return MessageIdentifier.TerminalServiceIdentifier;
		}
		#endregion

		#region Process
		private void ProcessMessage(Transaction transaction)
		{
			try
			{
				// Transactions that are not open are ignored. An exception from any branch is only
				// logged, so no reply is sent for it.
				if (transaction.IsOpen)
				{
					if (transaction.Primary.IsMessage((Byte)10, (Byte)3))
					{
						ProcessS10F3(transaction);
						return;
					}
					else if (transaction.Primary.IsMessage((Byte)10, (Byte)5))
					{
						ProcessS10F5(transaction);
						return;
					}
					else
					{
						RejectMessage(transaction);
						return;
					}
				}
			}
			catch (Exception e)
			{
				logger.Error(e.Message);
			}
		}

		private void ProcessS10F3(Transaction transaction)
		{
			ListItem parameters = transaction.Primary.Item as ListItem;
			if (parameters != null && parameters.Items.Count == 2)
			{
				Byte[] tidB = parameters.Items[0].Value as Byte[];
				// The TID is taken from the first byte of the binary item, so binary {0x02} gives
				// TID 2. A non-binary item or an empty array throws, and the exception lands in
				// the catch of ProcessMessage.
				UInt32 tid = (uint)tidB[0];
				String message = parameters.Items[1].ToString();
				TerminalDisplayEventArgs e = new TerminalDisplayEventArgs(tid, message);
				OnNewTerminalMessageEvent(e);
				// e.Result now holds whatever the handlers set, or NotAccepted when no handler is
				// attached.
				transaction.AddSecondary(TerminalDisplaySingleAcknowledge.Create(e.Result));

				_messageHandler.PostMessage(transaction);
			}
			else
			{
				// invalid parameters, send illegal data
				InvalidParameter(transaction);
			}
		}

		private void ProcessS10F5(Transaction transaction)
		{
			ListItem parameters = transaction.Primary.Item as ListItem;
			// The second element must be exactly a ListItem, because the types are compared with
			// GetType rather than tested for assignability.
			if (parameters != null && parameters.Items.Count == 2 && parameters.Items[1].GetType() == typeof(ListItem))
			{
				ListItem messages = parameters.Items[1] as ListItem;
				string[] msg = new string[messages.Length];
				for (int i = 0; i < messages.Length; ++i)
				{
					// Each line becomes the item's ToString text; an empty list yields an empty
					// block.
					msg[i] = messages[i].ToString();
				}

				TerminalDisplayEventArgs e = new TerminalDisplayEventArgs(msg);


				OnNewTerminalMessageEvent(e);

				transaction.AddSecondary(TerminalDisplayMultiAcknowledge.Create(e.Result));

				_messageHandler.PostMessage(transaction);

			}
			else
			{
				// invalid parameters, send illegal data
				InvalidParameter(transaction);
			}
		}

		private void InvalidParameter(Transaction transaction)
		{
			transaction.AddSecondary(IllegalData.Create(transaction.MessageHeader));
			_messageHandler.PostMessage(transaction);
		}

		private void RejectMessage(Transaction transaction)
		{
			transaction.AddSecondary(UnrecognizedFunctionType.Create(transaction.MessageHeader));
			// Unlike the other replies, this one goes out through SendMessage rather than
			// PostMessage.
			_messageHandler.SendMessage(transaction);
		}
		#endregion

		#region Fields
		private ILogger logger;
		private MessageHandler _messageHandler;
		#endregion
	}
}
