/*
 * Defines processing-management message classes. Each factory wraps a caller-built ListItem,
 * without inspecting it, in a message whose direction is fixed by the factory and matches the
 * Direction in its Metadata attribute. Requests and notifications are marked ReplyOption Required,
 * and the confirm reply for an alert carries no body.
 */
using Alraro.Talranix.SecsLib.Items;
using System;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Process Job Create Request (PRJCR)
	/// </summary>
	[Serializable]
	[Metadata(F = 3, Mnemonic = "PRJCR", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
	public sealed class ProcessJobCreateRequestMessage : ProcessingManagementMessage
	{
		internal ProcessJobCreateRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// The host's job-create list is passed through without checks, with the direction fixed to
		/// HostToEquipment.
		/// </summary>
		public static ProcessJobCreateRequestMessage Create(ListItem li)
		{
			return new ProcessJobCreateRequestMessage(li, MessageDirection.HostToEquipment);
		}
	}

	/// <summary>
	/// Process Job Create Acknowledge (PRJCA)
	/// </summary>
	[Serializable]
	[Metadata(F = 4, Mnemonic = "PRJCA", Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class ProcessJobCreateAcknowledgeMessage : ProcessingManagementMessage
	{
		internal ProcessJobCreateAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// The acknowledge goes the opposite way from its request, and its attribute sets no
		/// ReplyOption.
		/// </summary>
		public static ProcessJobCreateAcknowledgeMessage Create(ListItem li)
		{
			return new ProcessJobCreateAcknowledgeMessage(li, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Process Job Command Request (PRJCMDR)
	/// </summary>
	[Serializable]
	[Metadata(F = 5, Mnemonic = "PRJCMDR", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
	public sealed class ProcessJobCommandRequestMessage : ProcessingManagementMessage
	{
		internal ProcessJobCommandRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Any list the caller supplies is sent with the direction fixed to HostToEquipment.
		/// </summary>
		public static ProcessJobCommandRequestMessage Create(ListItem item)
		{
			return new ProcessJobCommandRequestMessage(item, MessageDirection.HostToEquipment);
		}
	}

	/// <summary>
	/// Process Job Command Acknowledge (PRJCMDA)
	/// </summary>
	[Serializable]
	[Metadata(F = 6, Mnemonic = "PRJCMDA", Direction = MessageAllowedDirection.EquipmentToHostOnly)]
	public sealed class ProcessJobCommandAcknowledgeMessage : ProcessingManagementMessage
	{
		internal ProcessJobCommandAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static ProcessJobCommandAcknowledgeMessage Create(ListItem item)
		{
			return new ProcessJobCommandAcknowledgeMessage(item, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Process Job Alert Notify (PRJA)
	/// </summary>
	[Serializable]
	[Metadata(F = 7, Mnemonic = "PRJA", Direction = MessageAllowedDirection.EquipmentToHostOnly, ReplyOption = MessageReplyOption.Required)]
	public sealed class ProcessJobAlertNotifyMessage : ProcessingManagementMessage
	{
		internal ProcessJobAlertNotifyMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// An equipment-side alert that requires a reply; that reply is built by
		/// ProcessJobAlertConfirmMessage.Create.
		/// </summary>
		public static ProcessJobAlertNotifyMessage Create(ListItem item)
		{
			return new ProcessJobAlertNotifyMessage(item, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Process Job Alert Confirm (PRJAC)
	/// </summary>
	[Serializable]
	[Metadata(F = 8, Mnemonic = "PRJAC", Direction = MessageAllowedDirection.HostToEquipmentOnly, HeaderOnly = true)]
	public sealed class ProcessJobAlertConfirmMessage : ProcessingManagementMessage
	{
		internal ProcessJobAlertConfirmMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Takes no argument and passes a null item, consistent with HeaderOnly = true on its
		/// attribute.
		/// </summary>
		public static ProcessJobAlertConfirmMessage Create()
		{
			return new ProcessJobAlertConfirmMessage(null, MessageDirection.HostToEquipment);
		}
	}

	/// <summary>
	/// Process Job Event Notify (PRJE)
	/// </summary>
	[Serializable]
	[Metadata(F = 9, Mnemonic = "PRJE", Direction = MessageAllowedDirection.EquipmentToHostOnly, ReplyOption = MessageReplyOption.Required)]
	public sealed class ProcessJobEventNotifyMessage : ProcessingManagementMessage
	{
		internal ProcessJobEventNotifyMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// The equipment's event list is wrapped as given and sent EquipmentToHost, and a reply is
		/// required.
		/// </summary>
		public static ProcessJobEventNotifyMessage Create(ListItem item)
		{
			return new ProcessJobEventNotifyMessage(item, MessageDirection.EquipmentToHost);
		}
	}


}
