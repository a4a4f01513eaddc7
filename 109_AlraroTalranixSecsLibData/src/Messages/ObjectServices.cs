/*
 * Defines one sealed message class per object-services function, each with an internal constructor
 * that hands a body item and direction to ObjectServicesMessage and a static Create factory. Most
 * factories return a message with a null body. The builders for GAD, SAD, GTD, GAND, CAO and DOA
 * turn caller data, an acknowledge code and an ErrorCollection into a nested ListItem tree. Each
 * of these ends with a status list: the ack code, then one [code, text] list per error, or a
 * single empty list when there are no errors. COR and the one-argument CAO factory wrap a
 * caller-built ListItem as given.
 */
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Get Attribute Data (GAD)
	/// </summary>
	[Serializable]
	[Metadata(F = 2, Mnemonic = "GAD", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetAttributeDataMessage : ObjectServicesMessage
	{
		/// <summary>
		/// Internal, so instances come only from the Create factories in this assembly; the item
		/// becomes the message body and the direction goes to the base unchanged.
		/// </summary>
		internal GetAttributeDataMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Builds the body L[ L[ L[spec, L[ L[name, value]... ] ]... ], status ]. For example,
		/// {"C1": {"Id": "X", "Qty": 3}} with no errors gives one object entry holding two
		/// name/value pairs, with status [ack, L[]]. Each value is passed to Item.Create typed as
		/// object, so its item format depends on that call.
		/// </summary>
		public static GetAttributeDataMessage Create(IDictionary<string, Dictionary<string, object>> data, ObjectAcknowledge ack, ErrorCollection errors)
		{
			// li is the whole body, dataLi gathers one entry per object, and errLi gathers the ack
			// code plus the errors.
			var li = new ListItem();
			var dataLi = new ListItem();
			var errLi = new ListItem();
			// Entries follow the dictionary's enumeration order. A null data throws
			// NullReferenceException here, and an empty dictionary leaves dataLi empty, though it
			// is still sent.
			foreach (string objectSpecifier in data.Keys)
			{
				// Here objectSecsData holds the name/value pairs and attrAndData the [spec, pairs]
				// entry; SetAttributeDataMessage swaps the roles of these two names but builds the
				// same shape.
				var objectSecsData = new ListItem();
				var attrAndData = new ListItem();
				foreach (string name in data[objectSpecifier].Keys)
				{
					var secsData = new ListItem();
					secsData.AddItem(Item.Create(name));
					// The value is looked up again by key, so each pair is [name, value] in that
					// order.
					secsData.AddItem(Item.Create(data[objectSpecifier][name]));
					objectSecsData.AddItem(secsData);
				}
				// The specifier goes in before the pairs list, so each entry reads [spec, pairs].
				attrAndData.AddItem(Item.Create(objectSpecifier));
				attrAndData.AddItem(objectSecsData);
				dataLi.AddItem(attrAndData);
			}
			// The ack code goes first, so errLi always has at least one item, which the count
			// check below relies on.
			errLi.AddItem(Item.Create(ack));

			// A null errors collection throws here; each error becomes a two-item list [ErrCode,
			// ErrText].
			foreach (ErrorItem error in errors)
			{
				var errorLi = new ListItem();
				errorLi.AddItem(Item.Create(error.ErrCode));
				errorLi.AddItem(Item.Create(error.ErrText));
				errLi.AddItem(errorLi);
			}
			//No Error found
			if (errLi.Items.Count == 1)
			{
				// A count of 1 means only the ack was added, so errors was empty. For example, two
				// errors leave the count at 3 and nothing is added, while no errors give [ack,
				// L[]].
				errLi.AddItem(new ListItem());
			}

			// Adding the data list before the status list fixes their positions in the body: index
			// 0 is data and index 1 is status.
			li.AddItem(dataLi);
			li.AddItem(errLi);
			// The direction is fixed to EquipmentToHost whatever side calls this.
			return new GetAttributeDataMessage(li, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Set Attribute Request (SAR)
	/// </summary>
	[Serializable]
	[Metadata(F = 3, Mnemonic = "SAR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class SetAttributeRequestMessage : ObjectServicesMessage
	{
		internal SetAttributeRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Returns a message with a null body item and a fixed EquipmentToHost direction; there is
		/// no overload that takes content.
		/// </summary>
		public static SetAttributeRequestMessage Create()
		{
			return new SetAttributeRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Set Attribute Data (SAD)
	/// </summary>
	[Serializable]
	[Metadata(F = 4, Mnemonic = "SAD", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class SetAttributeDataMessage : ObjectServicesMessage
	{
		internal SetAttributeDataMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Produces the same body shape as GetAttributeDataMessage.Create. Here objectSecsData is
		/// the [spec, pairs] entry and attrAndData is the pairs list.
		/// </summary>
		public static SetAttributeDataMessage Create(IDictionary<string, Dictionary<string, object>> data, ObjectAcknowledge ack, ErrorCollection errors)
		{
			var li = new ListItem();
			var dataLi = new ListItem();
			var errLi = new ListItem();
			foreach (string objectSpecifier in data.Keys)
			{
				var objectSecsData = new ListItem();
				var attrAndData = new ListItem();
				// The specifier is added before the loop so it leads the entry, ahead of the pairs
				// list added afterwards.
				objectSecsData.AddItem(Item.Create(objectSpecifier));
				foreach (string name in data[objectSpecifier].Keys)
				{
					var secsData = new ListItem();
					secsData.AddItem(Item.Create(name));
					secsData.AddItem(Item.Create(data[objectSpecifier][name]));
					// Each [name, value] pair is collected in attrAndData, which is attached to
					// the entry after the loop.
					attrAndData.AddItem(secsData);
				}
				objectSecsData.AddItem(attrAndData);
				dataLi.AddItem(objectSecsData);
			}
			// The ack goes first so the error count check below works the same way as in the other
			// builders.
			errLi.AddItem(Item.Create(ack));

			foreach (ErrorItem error in errors)
			{
				var errorLi = new ListItem();
				errorLi.AddItem(Item.Create(error.ErrCode));
				errorLi.AddItem(Item.Create(error.ErrText));
				errLi.AddItem(errorLi);
			}
			//No Error found
			if (errLi.Items.Count == 1)
			{
				errLi.AddItem(new ListItem());
			}

			li.AddItem(dataLi);
			li.AddItem(errLi);
			return new SetAttributeDataMessage(li, MessageDirection.EquipmentToHost);
		}

	}

	/// <summary>
	/// Get Type Request (GTR)
	/// </summary>
	[Serializable]
	[Metadata(F = 5, Mnemonic = "GTR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetTypeRequestMessage : ObjectServicesMessage
	{
		internal GetTypeRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GetTypeRequestMessage Create()
		{
			return new GetTypeRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Get Type Data (GTD)
	/// </summary>
	[Serializable]
	[Metadata(F = 6, Mnemonic = "GTD", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetTypeDataMessage : ObjectServicesMessage
	{
		internal GetTypeDataMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Unlike the dictionary-based builders, items here use explicit format codes: "A" for each
		/// type name and each error text, and "U8" for each error code, which is passed as its
		/// ToString text. For example, ["Carrier", "Substrate"] with one error gives L[ L[A, A],
		/// L[ack, L[U8, A]] ].
		/// </summary>
		public static GetTypeDataMessage Create(List<string> data, ObjectAcknowledge ack, ErrorCollection errors)
		{
			var li = new ListItem();
			var dataLi = new ListItem();
			var errLi = new ListItem();
			// List order is kept and duplicate names are sent twice; a null list throws here.
			foreach (string typeName in data)
			{
				dataLi.AddItem(Item.CreateItem("A", typeName));
			}
			errLi.AddItem(Item.Create(ack));

			foreach (ErrorItem error in errors)
			{
				var errorLi = new ListItem();
				// The code is turned into text and parsed back by CreateItem under the "U8"
				// format, so its string form must be a valid unsigned number.
				errorLi.AddItem(Item.CreateItem("U8", error.ErrCode.ToString()));
				errorLi.AddItem(Item.CreateItem("A", error.ErrText));
				errLi.AddItem(errorLi);
			}
			//No Error found
			if (errLi.Items.Count == 1)
			{
				errLi.AddItem(new ListItem());
			}

			li.AddItem(dataLi);
			li.AddItem(errLi);
			return new GetTypeDataMessage(li, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Get Attribute Name Request (GANR)
	/// </summary>
	[Serializable]
	[Metadata(F = 7, Mnemonic = "GANR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetAttributeNameRequestMessage : ObjectServicesMessage
	{
		internal GetAttributeNameRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GetAttributeNameRequestMessage Create()
		{
			return new GetAttributeNameRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Get Attribute Name Data (GAND)
	/// </summary>
	[Serializable]
	[Metadata(F = 8, Mnemonic = "GAND", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetAttributeNameDataMessage : ObjectServicesMessage
	{
		internal GetAttributeNameDataMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Each entry is [type name, L[attribute names...]]. For example, {"Carrier": ["Id",
		/// "Capacity"]} gives L[ L[ A"Carrier", L[A"Id", A"Capacity"] ] ], followed by the status
		/// list.
		/// </summary>
		public static GetAttributeNameDataMessage Create(IDictionary<string, List<string>> data, ObjectAcknowledge ack, ErrorCollection errors)
		{
			var li = new ListItem();
			var dataLi = new ListItem();
			var errLi = new ListItem();
			foreach (string typeName in data.Keys)
			{
				var typeData = new ListItem();
				var nameData = new ListItem();
				typeData.AddItem(Item.CreateItem("A", typeName));
				// A type mapped to an empty list yields [name, L[]], and a null list throws here.
				foreach (string attributeName in data[typeName])
				{
					nameData.AddItem(Item.CreateItem("A", attributeName));
				}
				typeData.AddItem(nameData);
				dataLi.AddItem(typeData);
			}
			errLi.AddItem(Item.Create(ack));

			// As in the other replies in this file, an empty list is added after the acknowledge
			// code when there are no errors.
			foreach (ErrorItem error in errors)
			{
				var errorLi = new ListItem();
				// Formats match GetTypeDataMessage: a "U8" code from its string form and "A" text.
				errorLi.AddItem(Item.CreateItem("U8", error.ErrCode.ToString()));
				errorLi.AddItem(Item.CreateItem("A", error.ErrText));
				errLi.AddItem(errorLi);
			}
			//No Error found
			if (errLi.Items.Count == 1)
			{
				errLi.AddItem(new ListItem());
			}

			li.AddItem(dataLi);
			li.AddItem(errLi);
			return new GetAttributeNameDataMessage(li, MessageDirection.EquipmentToHost);
		}

	}

	/// <summary>
	/// Create Object Request (COR)
	/// </summary>
	[Serializable]
	[Metadata(F = 9, Mnemonic = "COR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class CreateObjectRequestMessage : ObjectServicesMessage
	{
		internal CreateObjectRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// The caller-built list becomes the body as given, with no check on its structure.
		/// </summary>
		public static CreateObjectRequestMessage Create(ListItem li)
		{
			return new CreateObjectRequestMessage(li, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Create Object Acknowledge (CAO)
	/// </summary>
	[Serializable]
	[Metadata(F = 10, Mnemonic = "CAO", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class CreateObjectAcknowledgeMessage : ObjectServicesMessage
	{
		internal CreateObjectAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// The direction comes from the IsHost application setting: HostToEquipment when it is true
		/// and EquipmentToHost otherwise. The other overload always uses EquipmentToHost.
		/// </summary>
		public static CreateObjectAcknowledgeMessage Create(ListItem item)
		{
			return new CreateObjectAcknowledgeMessage(item, Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
		}

		/// <summary>
		/// Builds a three-part body [A spec, L[ L[key, value]... ], status] for a single object.
		/// For example, "C1" with {"Id": "X"} and no errors gives [A"C1", L[L["Id", "X"]], L[ack,
		/// L[]]].
		/// </summary>
		public static CreateObjectAcknowledgeMessage Create(string objSpecString, Dictionary<string, object> data, ObjectAcknowledge ack, ErrorCollection errors)
		{
			var li = new ListItem();
			// The specifier is wrapped directly as an ASCII item rather than through Item.Create.
			var objSpec = new AsciiItem(objSpecString);
			var dataSet = new ListItem();
			var errLi = new ListItem();

			// Pairs follow the dictionary's enumeration order; a null data throws here.
			foreach (KeyValuePair<string, object> item in data)
			{
				var itemListItem = new ListItem();
				itemListItem.AddItem(Item.Create(item.Key));
				itemListItem.AddItem(Item.Create(item.Value));
				dataSet.AddItem(itemListItem);
			}
			errLi.AddItem(Item.Create(ack));

			foreach (ErrorItem error in errors)
			{
				var errorLi = new ListItem();
				errorLi.AddItem(Item.Create(error.ErrCode));
				errorLi.AddItem(Item.Create(error.ErrText));
				errLi.AddItem(errorLi);
			}
			//No Error found
			if (errLi.Items.Count == 1)
			{
				errLi.AddItem(new ListItem());
			}

			// The three parts are added in the order specifier, attribute set, then status.
			li.AddItem(objSpec);
			li.AddItem(dataSet);
			li.AddItem(errLi);
			return new CreateObjectAcknowledgeMessage(li, MessageDirection.EquipmentToHost);
		}
	}


	/// <summary>
	/// Delete Object Request (DOR)
	/// </summary>
	[Serializable]
	[Metadata(F = 11, Mnemonic = "DOR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class DeleteObjectRequestMessage : ObjectServicesMessage
	{
		internal DeleteObjectRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static DeleteObjectRequestMessage Create()
		{
			return new DeleteObjectRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Delete Object Acknowledge (DOA)
	/// </summary>
	[Serializable]
	[Metadata(F = 12, Mnemonic = "DOA", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class DeleteObjectAcknowledgeMessage : ObjectServicesMessage
	{
		internal DeleteObjectAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Takes no object data, so dataLi stays empty and the body is always [L[], status].
		/// </summary>
		public static DeleteObjectAcknowledgeMessage Create(ObjectAcknowledge ack, ErrorCollection errors)
		{
			var li = new ListItem();
			var dataLi = new ListItem();
			var errLi = new ListItem();
			// The ack is the first status item, so with no errors the status becomes [ack, L[]].
			errLi.AddItem(Item.Create(ack));

			foreach (ErrorItem error in errors)
			{
				var errorLi = new ListItem();
				errorLi.AddItem(Item.Create(error.ErrCode));
				errorLi.AddItem(Item.Create(error.ErrText));
				errLi.AddItem(errorLi);
			}
			//No Error found
			if (errLi.Items.Count == 1)
			{
				errLi.AddItem(new ListItem());
			}

			// The empty data list keeps the status at the second position, as in the other
			// builders.
			li.AddItem(dataLi);
			li.AddItem(errLi);
			return new DeleteObjectAcknowledgeMessage(li, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Object Attach Request (OAR)
	/// </summary>
	[Serializable]
	[Metadata(F = 13, Mnemonic = "OAR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class ObjectAttachRequestMessage : ObjectServicesMessage
	{
		internal ObjectAttachRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static ObjectAttachRequestMessage Create()
		{
			return new ObjectAttachRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Object Attach Acknowledge (OAA)
	/// </summary>
	[Serializable]
	[Metadata(F = 14, Mnemonic = "OAA", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class ObjectAttachAcknowledgeMessage : ObjectServicesMessage
	{
		internal ObjectAttachAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static ObjectAttachAcknowledgeMessage Create()
		{
			return new ObjectAttachAcknowledgeMessage(null, MessageDirection.EquipmentToHost);
		}
	}


	/// <summary>
	/// Attached Object Action Request (AOAR)
	/// </summary>
	[Serializable]
	[Metadata(F = 15, Mnemonic = "AOAR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class AttachedObjectActionRequestMessage : ObjectServicesMessage
	{
		internal AttachedObjectActionRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static AttachedObjectActionRequestMessage Create()
		{
			return new AttachedObjectActionRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Attached Object Action Acknowledge (AOAA)
	/// </summary>
	[Serializable]
	[Metadata(F = 16, Mnemonic = "AOAA", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class AttachedObjectActionAcknowledgeMessage : ObjectServicesMessage
	{
		internal AttachedObjectActionAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static AttachedObjectActionAcknowledgeMessage Create()
		{
			return new AttachedObjectActionAcknowledgeMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Supervised Object Action Request (SOAR)
	/// </summary>
	[Serializable]
	[Metadata(F = 17, Mnemonic = "SOAR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class SupervisedObjectActionRequestMessage : ObjectServicesMessage
	{
		internal SupervisedObjectActionRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static SupervisedObjectActionRequestMessage Create()
		{
			return new SupervisedObjectActionRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Supervised Object Action Acknowledge (SOAA)
	/// </summary>
	[Serializable]
	[Metadata(F = 18, Mnemonic = "SOAA", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class SupervisedObjectActionAcknowledgeMessage : ObjectServicesMessage
	{
		internal SupervisedObjectActionAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static SupervisedObjectActionAcknowledgeMessage Create()
		{
			return new SupervisedObjectActionAcknowledgeMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Generic Service Request (GSR)
	/// </summary>
	[Serializable]
	[Metadata(F = 19, Mnemonic = "GSR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GenericServiceRequestMessage : ObjectServicesMessage
	{
		internal GenericServiceRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GenericServiceRequestMessage Create()
		{
			return new GenericServiceRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Generic Service Acknowledge (GSA)
	/// </summary>
	[Serializable]
	[Metadata(F = 20, Mnemonic = "GSA", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GenericServiceAcknowledgeMessage : ObjectServicesMessage
	{
		internal GenericServiceAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GenericServiceAcknowledgeMessage Create()
		{
			return new GenericServiceAcknowledgeMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Generic Service Completion Information (GSCI)
	/// </summary>
	[Serializable]
	[Metadata(F = 21, Mnemonic = "GSCI", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GenericServiceCompletionInformationMessage : ObjectServicesMessage
	{
		internal GenericServiceCompletionInformationMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GenericServiceCompletionInformationMessage Create()
		{
			return new GenericServiceCompletionInformationMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Generic Service Completion ACKnowledge (GSCA)
	/// </summary>
	[Serializable]
	[Metadata(F = 22, Mnemonic = "GSCA", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GenericServiceCompletionAcknowledgeMessage : ObjectServicesMessage
	{
		internal GenericServiceCompletionAcknowledgeMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GenericServiceCompletionAcknowledgeMessage Create()
		{
			return new GenericServiceCompletionAcknowledgeMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Multiblock Generic Service Data Inquire (GSDI)
	/// </summary>
	[Serializable]
	[Metadata(F = 23, Mnemonic = "GSDI", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class MultiblockGenericServiceDataInquireMessage : ObjectServicesMessage
	{
		internal MultiblockGenericServiceDataInquireMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static MultiblockGenericServiceDataInquireMessage Create()
		{
			return new MultiblockGenericServiceDataInquireMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Multiblock Generic Service Data Grant (GSDG)
	/// </summary>
	[Serializable]
	[Metadata(F = 24, Mnemonic = "GSDG", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class MultiblockGenericServiceDataGrantMessage : ObjectServicesMessage
	{
		internal MultiblockGenericServiceDataGrantMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static MultiblockGenericServiceDataGrantMessage Create()
		{
			return new MultiblockGenericServiceDataGrantMessage(null, MessageDirection.EquipmentToHost);
		}
	}


	/// <summary>
	/// Get Service Name Request (GSNR)
	/// </summary>
	[Serializable]
	[Metadata(F = 25, Mnemonic = "GSNR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetServiceNameRequestMessage : ObjectServicesMessage
	{
		internal GetServiceNameRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GetServiceNameRequestMessage Create()
		{
			return new GetServiceNameRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Get Service Name Data (GSND)
	/// </summary>
	[Serializable]
	[Metadata(F = 26, Mnemonic = "GSND", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetServiceNameDataMessage : ObjectServicesMessage
	{
		internal GetServiceNameDataMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		/// <summary>
		/// Unlike GetAttributeNameDataMessage, this data reply has no builder and carries a null
		/// body.
		/// </summary>
		public static GetServiceNameDataMessage Create()
		{
			return new GetServiceNameDataMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Get Service Parameter Name Request (GPNR)
	/// </summary>
	[Serializable]
	[Metadata(F = 27, Mnemonic = "GPNR", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetServiceParameterNameRequestMessage : ObjectServicesMessage
	{
		internal GetServiceParameterNameRequestMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GetServiceParameterNameRequestMessage Create()
		{
			return new GetServiceParameterNameRequestMessage(null, MessageDirection.EquipmentToHost);
		}
	}

	/// <summary>
	/// Get Service Parameter Name Data (GPND)
	/// </summary>
	[Serializable]
	[Metadata(F = 28, Mnemonic = "GPND", ReplyOption = MessageReplyOption.Required, HeaderOnly = false)]
	public sealed class GetServiceParameterNameDataMessage : ObjectServicesMessage
	{
		internal GetServiceParameterNameDataMessage(Item item, MessageDirection direction) : base(item, direction)
		{
		}

		public static GetServiceParameterNameDataMessage Create()
		{
			// Like GetServiceNameDataMessage, it returns a message with a null body and a fixed
			// EquipmentToHost direction.
			return new GetServiceParameterNameDataMessage(null, MessageDirection.EquipmentToHost);
		}
	}

}
