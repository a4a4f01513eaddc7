/*
 * Handles object-management traffic in both directions over XML messages. For outgoing calls, the
 * IObjectManager and IObjectServices methods build a typed request with a new DATAID from
 * GetNextDataId, await RequestAsync, and map the reply to a response object: AckCode 0 gives a
 * success response, and any other code gives a failure built from ErrorList. Incoming traffic
 * arrives in OnMessageFromHostInterface, which passes each Request to
 * HandleRequestFromHostInterfaceAsync. That method chooses a Process method by the Name attribute,
 * and the Process method calls the handler stored by the matching Register method and sends back
 * the converted reply. Values move between CLR objects and the wire through two paths:
 * ObjectToSemi and SemiToObject for format/text pairs, and ToSecsItem and ToObject for nested
 * element/list trees. The four handler fields and one CancellationTokenSource are the only state
 * the class holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests;
using PRIDALIN.FabLink.API.Internal.Messages;
using PRIDALIN.FabLink.VFLCommunication.Messaging;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using PRIDALIN.Core.IO;

namespace PRIDALIN.FabLink.API.Internal
{
	internal sealed class ObjectManager : ManagerBase<ToolToObjectManagerMessage, ObjectManagerToToolMessage>, IDisposable,
		IObjectManager, IObjectServices
	{
		public ObjectManager(IMessageProvider messageProvider, ILoggingMessages loggingMessages, GEM300.Common.IPersistentStorage persistentStorage) : base(messageProvider, loggingMessages, persistentStorage)
		{
		}

		/// <summary>
		/// Disposes the source whose Token is handed to every registered handler. Once disposed,
		/// reading Token in a Process method throws ObjectDisposedException, so no requests should
		/// arrive after this call.
		/// </summary>
		public void Dispose() => cancellationTokenSource.Dispose();

		/// <summary>
		/// Converts a CLR value into a SECS tree. Each supported scalar becomes a Secs_Element
		/// carrying the format and text that ObjectToSemi returns. Any other sequence becomes a
		/// Secs_List whose items are converted recursively. For example, new[] { 1, 2 } becomes a
		/// list holding two int elements.
		/// </summary>
		internal static object ToSecsItem(object value)
		{
			// Shared by every scalar case so the element layout is built in one place.
			Secs_Element CreateElement(object o)
			{
				(string format, string semi) = o.ObjectToSemi();

				Secs_Element element = new Secs_Element
				{
					Format = format,
					Value = semi
				};

				return element;
			}

			switch (value)
			{
				case byte b:
					return CreateElement(b);

				case ushort s:
					return CreateElement(s);

				case uint i:
					return CreateElement(i);

				case ulong l:
					return CreateElement(l);

				case sbyte sb:
					return CreateElement(sb);

				case short ss:
					return CreateElement(ss);

				case int si:
					return CreateElement(si);

				case long sl:
					return CreateElement(sl);

				case float f:
					return CreateElement(f);

				case double d:
					return CreateElement(d);

				// This case has to stay above the IEnumerable case. A string is also IEnumerable,
				// and without this case it would be turned into a list of chars, which then fail
				// in the default branch.
				case string str:
					return CreateElement(str);

				case bool b:
					return CreateElement(b);

				// Covers arrays and collections, including nested ones. If any item has an
				// unsupported type, the exception is thrown while ToArray runs, so no partial list
				// is returned.
				case IEnumerable enumerable:
					Secs_List list = new Secs_List
					{
						Items = enumerable
							.Cast<object>()
							.Select(ToSecsItem)
							.ToArray()
					};

					return list;

				// Type patterns never match null, so a null value also ends up here. So do any
				// types not listed above, such as char or decimal.
				default:
					throw new ArgumentException("Unknown format", nameof(value));
			}
		}

		/// <summary>
		/// Runs synchronously for each incoming message and hands the parsed request on to the
		/// async dispatcher.
		/// </summary>
		protected override void OnMessageFromHostInterface(IMessageReceived<ObjectManagerToToolMessage> messageHandle)
		{
			using (StringReader sr = new StringReader(messageHandle.Message.Message))
			using (XmlReader xmlReader = XmlReader.Create(sr))
			{
				// Moves to the first node. Only a first node named Request is handled; any other
				// message is dropped without a reply.
				xmlReader.Read();

				if (xmlReader.Name != "Request")
					return;

				// The task is passed to UpdateTaskMonitor rather than awaited here. The reader is
				// used safely because each branch of the dispatcher finishes all reads from
				// xmlReader before its first await, so the reads are done before the using blocks
				// dispose the reader. Any new branch must read everything it needs before
				// awaiting.
				UpdateTaskMonitor(HandleRequestFromHostInterfaceAsync(xmlReader));
			}
		}

		/// <summary>
		/// Inverse of ToSecsItem. A list becomes an object[] whose items are converted recursively,
		/// and an element is parsed with SemiToObject using its own Format. Null and unknown node
		/// types throw.
		/// </summary>
		private static object ToObject(object listOrElement)
		{
			switch (listOrElement)
			{
				case Secs_List list:
					object[] content = list.Items.Select(ToObject).ToArray();
					return content;

				case Secs_Element element:
					return element.Value.SemiToObject(element.Format);

				default:
					throw new ArgumentException("Invalid value", nameof(listOrElement));
			}
		}

		/// <summary>
		/// Chooses the service by the Name attribute. Each known name deserializes the whole
		/// message with a serializer whose root is "Request" and then passes it to its Process
		/// method.
		/// </summary>
		private async Task HandleRequestFromHostInterfaceAsync(XmlReader xmlReader)
		{
			string name = xmlReader.GetAttribute("Name");

			switch (name)
			{
				case "GetAttributes":
					ObjectManager_GetAttributes_OmToTool_Request getAttributesRequest = GetXmlSerializer<ObjectManager_GetAttributes_OmToTool_Request>("Request")
						.Deserialize(xmlReader);
					await ProcessGetAttributesByHostAsync(getAttributesRequest);
					break;

				case "SetAttribute":
					ObjectManager_SetAttribute_OmToTool_Request setAttributeRequest = GetXmlSerializer<ObjectManager_SetAttribute_OmToTool_Request>("Request")
						.Deserialize(xmlReader);
					await ProcessSetAttributesByHostAsync(setAttributeRequest);
					break;

				case "CreateObject":
					ObjectManager_CreateObject_OmToTool_Request createObjectRequest = GetXmlSerializer<ObjectManager_CreateObject_OmToTool_Request>("Request")
						.Deserialize(xmlReader);
					await ProcessCreateObjectByHostAsync(createObjectRequest);
					break;

				case "DeleteObject":
					ObjectManager_DeleteObject_Request deleteObjectRequest = GetXmlSerializer<ObjectManager_DeleteObject_Request>("Request")
						.Deserialize(xmlReader);
					await ProcessDeleteObjectByHostAsync(deleteObjectRequest);
					break;

				default:
					// Used when the name is unknown. The DATAID is echoed if it parses as uint. A
					// missing attribute yields null, which fails the parse, so "abc" and an absent
					// attribute both produce 0, while "42" produces 42.
					uint dataId = 0;

					if (uint.TryParse(xmlReader.GetAttribute("DATAID"), out uint parsedDataId))
						dataId = parsedDataId;

					UnsupportedServiceReply reply = new UnsupportedServiceReply
					{
						Name = name,
						AckCode = 1,
						DATAID = dataId,
						ErrorList = new[]
						{
							new ReplyErrorListError
							{
								Code = 999,
								Text = $"The service request {name} is currently not supported by the FabLink ObjectManager API."
							}
						}
					};

					await SendReplyAsync(reply);

					break;
			}
		}

		#region IObjectManager impl

		/// <summary>
		/// Sends only the first object identifier; First throws InvalidOperationException if the
		/// list is empty.
		/// </summary>
		async Task<GetAttributesResponse> IObjectManager.GetAttributesAsync(GetAttributesRequest arguments, CancellationToken cancellationToken)
		{
			ObjectManager_GetAttributesFromFabLink_Request request = new ObjectManager_GetAttributesFromFabLink_Request
			{
				DATAID = GetNextDataId(),
				Name = ObjectManager_GetAttributesFromFabLink_RequestName.GetAttributes,
				Object = new ObjectManager_Object
				{
					Type = arguments.ObjectType,
					ID = arguments.ObjectIdentifiers.First(),
					AttributeList = arguments.AttributeNames.Select(a => new ObjectManager_AttributeNode{Name = a}).ToArray()
				}
			};

			ObjectManager_GetAttributesFromFabLink_Reply reply = await RequestAsync<ObjectManager_GetAttributesFromFabLink_Request, ObjectManager_GetAttributesFromFabLink_Reply>(request, cancellationToken);

			// Each attribute value is taken from Value. When Value is null, the Text lines are
			// joined with Environment.NewLine before SemiToObject parses them by Format.
			// ToDictionary throws ArgumentException if the reply repeats an attribute name.
			ObjectAttributeValues[] objectAttributeValues = reply.AckCode == 0
				? new[]
				{
					new ObjectAttributeValues(
						arguments.ObjectIdentifiers.First(),
						reply.Attributes.ToDictionary(a => a.Name, a => (a.Value ?? string.Join(Environment.NewLine, a.Text)).SemiToObject(a.Format)))
				}
				: Array.Empty<ObjectAttributeValues>();

			// A failed reply yields no attribute values; only the error code/text pairs from
			// ErrorList are passed on.
			return reply.AckCode == 0
				? GetAttributesResponse.ForSuccess(objectAttributeValues)
				: GetAttributesResponse.ForFailure(reply.ErrorList.Select(e => new ReplyError(e.Code, e.Text)));
		}

		/// <summary>
		/// Sends one object's attributes as format/text pairs produced by ObjectToSemi.
		/// </summary>
		async Task<SetAttributesResponse> IObjectManager.SetAttributesAsync(
			SetAttributesRequest arguments, CancellationToken cancellationToken)
		{
			// Checked before any message is built, so an invalid call sends nothing and uses no
			// DATAID.
			if (arguments.ObjectIdentifiers.Count != 1)
				throw new ArgumentException("At the moment setting attributes in FabLink is supported only with exactly one object identifier", nameof(arguments));

			ObjectManager_SetAttributesInFabLink_Request request = new ObjectManager_SetAttributesInFabLink_Request
			{
				DATAID = GetNextDataId(),
				Name = ObjectManager_SetAttributesInFabLink_RequestName.SetAttributes,
				Object = new ObjectManager_Object
				{
					Type = arguments.ObjectType,
					ID = arguments.ObjectIdentifiers.Single(),
					AttributeList = arguments.AttributeValues
						.Select(pair =>
						{
							(string format, string semi) = pair.Value.ObjectToSemi();

							ObjectManager_AttributeNode attribute = new ObjectManager_AttributeNode
							{
								Name = pair.Key,
								Format = format
							};

							// Whatever the runtime type of the value, the text from ObjectToSemi
							// ends up in Value.
							switch (pair.Value)
							{
								default:
									attribute.Value = semi;
									break;
							}

							return attribute;
						})
						.ToArray()
				}
			};

			ObjectManager_SetAttributesInFabLink_Reply reply = await RequestAsync<ObjectManager_SetAttributesInFabLink_Request, ObjectManager_SetAttributesInFabLink_Reply>(request, cancellationToken);

			// A successful reply carries no values here, so success is reported with an empty
			// sequence.
			return reply.AckCode != 0
				? SetAttributesResponse.ForFailure(reply.ErrorList.Select(e => new ReplyError(e.Code, e.Text)))
				: SetAttributesResponse.ForSuccess(Enumerable.Empty<ObjectAttributeValues>());
		}

		/// <summary>
		/// Sends the new object's identifier, type and initial attributes using the same
		/// format/text mapping as SetAttributesAsync.
		/// </summary>
		async Task<CreateObjectResponse> IObjectManager.CreateObjectAsync(
			CreateObjectRequest arguments, CancellationToken cancellationToken)
		{
			ObjectManager_CreateObjectInFabLink_Request request = new ObjectManager_CreateObjectInFabLink_Request
			{
				DATAID = GetNextDataId(),
				Name = ObjectManager_CreateObjectInFabLink_RequestName.CreateObject,
				Object = new ObjectManager_Object
				{
					ID = arguments.ObjectIdentifier,
					Type = arguments.ObjectType,
					AttributeList = arguments.AttributeValues
						.Select(pair =>
						{
							(string format, string semi) = pair.Value.ObjectToSemi();

							ObjectManager_AttributeNode attribute = new ObjectManager_AttributeNode
							{
								Name = pair.Key,
								Format = format
							};

							switch (pair.Value)
							{
								default:
									attribute.Value = semi;
									break;
							}

							return attribute;
						})
						.ToArray()
				}
			};

			ObjectManager_CreateObjectInFabLink_Reply reply = await RequestAsync<ObjectManager_CreateObjectInFabLink_Request, ObjectManager_CreateObjectInFabLink_Reply>(request, cancellationToken);

			// Success is decided only by AckCode; AddErrors receives the whole reply.
			CreateObjectResponse response = new CreateObjectResponse(reply.AckCode == 0);
			response.AddErrors(reply);

			return response;
		}

		/// <summary>
		/// Only type and identifier are sent; no attribute list is built for a delete.
		/// </summary>
		async Task<DeleteObjectResponse> IObjectManager.DeleteObjectAsync(
			DeleteObjectRequest arguments, CancellationToken cancellationToken)
		{
			ObjectManager_DeleteObject_Request request = new ObjectManager_DeleteObject_Request
			{
				DATAID = GetNextDataId(),
				Name = ObjectManager_DeleteObject_RequestName.DeleteObject,
				Object = new ObjectManager_Object
				{
					ID = arguments.ObjectIdentifier,
					Type = arguments.ObjectType
				}
			};

			ObjectManager_DeleteObject_Reply reply = await RequestAsync<ObjectManager_DeleteObject_Request, ObjectManager_DeleteObject_Reply>(request, cancellationToken);

			DeleteObjectResponse response = new DeleteObjectResponse(reply.AckCode == 0);
			response.AddErrors(reply);

			return response;
		}

		#endregion

		#region IObjectServices impl

		/// <summary>
		/// Builds a filtered query. Each filter value goes through ToSecsItem, so an unsupported
		/// filter value throws before anything is sent. The relationship is written with
		/// ToXmlValue.
		/// </summary>
		async Task<GetAttributesResponse> IObjectServices.GetAttributesFromHostAsync(GetAttributesRequest arguments,
			CancellationToken cancellationToken)
		{
			ObjectManager_GetAttributesFromHost_Request request = new ObjectManager_GetAttributesFromHost_Request
			{
				DATAID = GetNextDataId(),
				Name = ObjectManager_GetAttributesFromHost_RequestName.GetAttributesFromHost,
				GetAttributesRequest = new ObjectManager_GetAttributesRequest
				{
					ObjectFilter = new ObjectManager_GetAttributesObjectFilter
					{
						OwnerSpecifier = arguments.OwnerSpecifier,
						ObjectType = arguments.ObjectType,
						ObjectInstances = arguments.ObjectIdentifiers
							.Select(o => new ObjectManager_ObjectInstance { ID = o })
							.ToArray(),
						FilterAttributes = arguments.AttributeFilters
							.Select(f => new ObjectManager_FilterAttribute
							{
								Name = f.Name,
								Relationship = f.ValueRelationship.ToXmlValue(),
								Item = ToSecsItem(f.Value)
							})
							.ToArray()
					},
					RequestedAttributes = arguments.AttributeNames
						.Select(a => new ObjectManager_RequestedAttribute{Name = a})
						.ToArray()
				}
			};

			ObjectManager_GetAttributesFromHost_Reply reply =
				await RequestAsync<ObjectManager_GetAttributesFromHost_Request, ObjectManager_GetAttributesFromHost_Reply>(request, cancellationToken);

			// Objects with a null, empty or whitespace ID are dropped before their attributes are
			// converted.
			return reply.AckCode == 0
				? GetAttributesResponse.ForSuccess(reply.Objects
					.Where(x => !string.IsNullOrWhiteSpace(x.ID))
					.Select(CreateAttributeValues))
				: GetAttributesResponse.ForFailure(reply.ErrorList.Select(e => new ReplyError(e.Code, e.Text)));
		}

		/// <summary>
		/// Shared by GetAttributesFromHostAsync and SetAttributesOnHostAsync. A null or empty
		/// AttributeValue gives an empty dictionary. Attributes with blank names are skipped, and a
		/// repeated name makes ToDictionary throw.
		/// </summary>
		private static ObjectAttributeValues CreateAttributeValues(ObjectManager_ResultObject resultObject)
		{
			Dictionary<string, object> attributes = new Dictionary<string, object>();

			if (resultObject.AttributeValue != null && resultObject.AttributeValue.Any())
				attributes = resultObject.AttributeValue
					.Where(x => !string.IsNullOrWhiteSpace(x.Name))
					.ToDictionary(a => a.Name, a => ToObject(a.Item));

			return new ObjectAttributeValues(resultObject.ID, attributes);
		}

		/// <summary>
		/// Asks for the attribute names of several object types in one request.
		/// </summary>
		async Task<GetAttributeNamesResponse> IObjectServices.GetAttributeNamesFromHostAsync(
			GetAttributeNamesRequest arguments, CancellationToken cancellationToken)
		{
			ObjectManager_GetAttributeNamesFromHost_Request request = new ObjectManager_GetAttributeNamesFromHost_Request
			{
				DATAID = GetNextDataId(),
				GetAttributeNamesRequest = new ObjectManager_GetAttributeNamesFromHost_RequestGetAttributeNamesRequest
				{
					OwnerSpecifier = arguments.OwnerSpecifier,
					ObjectType = arguments.ObjectTypes
						.Select(type => new ObjectManager_GetAttributeNamesFromHost_RequestGetAttributeNamesRequestObjectType {Name = type})
						.ToArray()
				}
			};

			ObjectManager_GetAttributeNamesFromHost_Reply reply =
				await RequestAsync<ObjectManager_GetAttributeNamesFromHost_Request,
					ObjectManager_GetAttributeNamesFromHost_Reply>(request, cancellationToken);

			return reply.AckCode == 0
				? GetAttributeNamesResponse.ForSuccess(reply.ObjectTypes
					.Select(type =>
					{
						// A type with no Attribute entries (null or empty) still appears in the
						// result, with an empty list of names.
						IEnumerable<string> attributeNames = type.Attribute != null && type.Attribute.Any()
							? type.Attribute.Select(a => a.Name)
							: new List<string>();

						return new ObjectTypeAttributeNames(type.Name, attributeNames);
					}))
				: GetAttributeNamesResponse.ForFailure(reply.ErrorList.Select(e => new ReplyError(e.Code, e.Text)));
		}

		/// <summary>
		/// Same attribute mapping as CreateObjectAsync, but the request goes toward the host and
		/// the reply is checked for consistency.
		/// </summary>
		async Task<CreateObjectResponse> IObjectServices.CreateObjectOnHostAsync(
			CreateObjectRequest arguments, CancellationToken cancellationToken)
		{
			ObjectManager_CreateObjectOnHost_Request request = new ObjectManager_CreateObjectOnHost_Request
			{
				DATAID = GetNextDataId(),
				Name = ObjectManager_CreateObjectOnHost_RequestName.CreateObjectOnHost,
				Object = new ObjectManager_Object
				{
					ID = arguments.ObjectIdentifier,
					Type = arguments.ObjectType,
					AttributeList = arguments.AttributeValues
						.Select(pair =>
						{
							(string format, string semi) = pair.Value.ObjectToSemi();

							ObjectManager_AttributeNode attribute = new ObjectManager_AttributeNode
							{
								Name = pair.Key,
								Format = format
							};

							switch (pair.Value)
							{
								default:
									attribute.Value = semi;
									break;
							}

							return attribute;
						})
						.ToArray()
				}
			};

			ObjectManager_CreateObjectOnHost_Reply reply = await RequestAsync<ObjectManager_CreateObjectOnHost_Request, ObjectManager_CreateObjectOnHost_Reply>(request, cancellationToken);

			// A reply that reports success while also listing errors is rejected with an exception
			// instead of being turned into a response.
			if (reply.AckCode == 0 && reply.ErrorList != null && reply.ErrorList.Any())
				throw new InvalidOperationException("Acknowledge code is 0 (success) but the reply contains errors");

			CreateObjectResponse response = new CreateObjectResponse(reply.AckCode == 0);
			response.AddErrors(reply);

			return response;
		}

		/// <summary>
		/// Unlike SetAttributesAsync, this sends values as SECS items from ToSecsItem rather than
		/// format/text pairs, and it can target several object instances.
		/// </summary>
		async Task<SetAttributesResponse> IObjectServices.SetAttributesOnHostAsync(SetAttributesRequest arguments,
			CancellationToken cancellationToken)
		{
			ObjectManager_SetAttributesOnHost_Request request = new ObjectManager_SetAttributesOnHost_Request
			{
				DATAID = GetNextDataId(),
				Name = ObjectManager_SetAttributesOnHost_RequestName.SetAttributesOnHost,
				SetAttributesOnHostRequest = new ObjectManager_SetAttributesOnHostRequest
				{
					ObjectFilter = new ObjectManager_SetAttributesObjectFilter
					{
						OwnerSpecifier = arguments.OwnerSpecifier,
						ObjectType = arguments.ObjectType,
						ObjectInstances = arguments.ObjectIdentifiers
							.Select(o => new ObjectManager_ObjectInstance {ID = o})
							.ToArray()
					},
					AttributeValues = arguments.AttributeValues
						.Select(pair => new ObjectManager_AttributeNode
						{
							Name = pair.Key,
							Item = ToSecsItem(pair.Value)
						})
						.ToArray()
				}
			};

			ObjectManager_SetAttributesOnHost_Reply reply =
				await RequestAsync<ObjectManager_SetAttributesOnHost_Request, ObjectManager_SetAttributesOnHost_Reply>(request, cancellationToken);

			// The returned objects go through CreateAttributeValues without the blank-ID filter
			// used in GetAttributesFromHostAsync.
			return reply.AckCode == 0
				? SetAttributesResponse.ForSuccess(reply.Objects.Select(CreateAttributeValues))
				: SetAttributesResponse.ForFailure(reply.ErrorList.Select(e => new ReplyError(e.Code, e.Text)));
		}

		/// <summary>
		/// Each Register method replaces any earlier handler, so only one handler per service is
		/// active. Passing null makes later host requests for that service get a NotImplemented
		/// reply.
		/// </summary>
		void IObjectServices.RegisterGetAttributes(
			Func<GetAttributesRequest, CancellationToken, Task<GetAttributesResponse>> handler)
			=> getAttributeRegistration = handler;

		void IObjectServices.RegisterSetAttributes(
			Func<SetAttributesRequest, CancellationToken, Task<SetAttributesResponse>> handler)
			=> setAttributeRegistration = handler;

		void IObjectServices.RegisterCreateObject(
			Func<CreateObjectRequest, CancellationToken, Task<CreateObjectResponse>> handler)
			=> createObjectRegistration = handler;

		void IObjectServices.RegisterDeleteObject(
			Func<DeleteObjectRequest, CancellationToken, Task<DeleteObjectResponse>> handler)
			=> deleteObjectRegistration = handler;

		#endregion

		// Request handling
		#region

		async Task ProcessGetAttributesByHostAsync(ObjectManager_GetAttributes_OmToTool_Request xmlRequest)
		{
			// Checked on each request, so a handler registered after startup takes effect on the
			// next incoming message.
			if (getAttributeRegistration == null)
			{
				// The reply still echoes the request's Name and DATAID so the sender can match it.
				await SendReplyAsync(new ObjectManager_GetAttributes_OmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
				return;
			}

			// Copies the object type, the instance IDs and the requested attribute names into the
			// API request. Filter attributes from the XML are not copied.
			GetAttributesRequest request = new GetAttributesRequest(xmlRequest.GetAttributesRequest.ObjectFilter.ObjectType);
			xmlRequest.GetAttributesRequest.ObjectFilter.ObjectInstances.ForEach(@object => request.ObjectIdentifiers.Add(@object.ID));
			xmlRequest.GetAttributesRequest.RequestedAttributes.ForEach(attribute => request.AttributeNames.Add(attribute.Name));

			// Any exception from the handler propagates into the task handed to UpdateTaskMonitor,
			// and no reply is sent. ToXml puts the original DATAID on the reply.
			ObjectManager_GetAttributesFromHost_Reply xmlReply = (await getAttributeRegistration(request, cancellationTokenSource.Token)).ToXml(xmlRequest.DATAID);

			await SendReplyAsync(xmlReply);
		}

		async Task ProcessSetAttributesByHostAsync(ObjectManager_SetAttribute_OmToTool_Request xmlRequest)
		{
			if (setAttributeRegistration == null)
			{
				await SendReplyAsync(new ObjectManager_SetAttribute_OmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
				return;
			}

			// Each value comes from Value, or from the Item lines joined with Environment.NewLine
			// when Value is null. The text is parsed by its Format. A repeated attribute name
			// throws.
			SetAttributesRequest request = new SetAttributesRequest(xmlRequest.Object.Type,
				xmlRequest.Object.AttributeList.ToDictionary(a => a.Name,
					a => (a.Value ?? string.Join(Environment.NewLine, a.Item)).SemiToObject(a.Format)));
			// The XML carries a single object, so the request always holds exactly one identifier.
			request.ObjectIdentifiers.Add(xmlRequest.Object.ID);

			ObjectManager_SetAttribute_OmToTool_Reply xmlReply = (await setAttributeRegistration(request, cancellationTokenSource.Token)).ToXml(xmlRequest.DATAID);

			await SendReplyAsync(xmlReply);
		}

		async Task ProcessCreateObjectByHostAsync(ObjectManager_CreateObject_OmToTool_Request xmlRequest)
		{
			if (createObjectRegistration == null)
			{
				await SendReplyAsync(new ObjectManager_CreateObject_OmToTool_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
				return;
			}

			// Uses the same Value-or-joined-Item rule as the set handler; a repeated attribute
			// name throws before the handler is called.
			Dictionary<string, object> attributeValues = xmlRequest.Object.AttributeList.ToDictionary(a => a.Name,
				a => (a.Value ?? string.Join(Environment.NewLine, a.Item)).SemiToObject(a.Format));

			CreateObjectRequest request = new CreateObjectRequest(xmlRequest.Object.Type, xmlRequest.Object.ID, attributeValues);

			ObjectManager_CreateObject_OmToTool_Reply xmlReply = (await createObjectRegistration(request, cancellationTokenSource.Token)).ToXml(xmlRequest.DATAID);

			await SendReplyAsync(xmlReply);
		}

		async Task ProcessDeleteObjectByHostAsync(ObjectManager_DeleteObject_Request xmlRequest)
		{
			if (deleteObjectRegistration == null)
			{
				await SendReplyAsync(new ObjectManager_DeleteObject_Reply().NotImplemented(xmlRequest.Name.ToString(), xmlRequest.DATAID));
				return;
			}

			// Only the type and identifier are passed on; the handler's response is converted back
			// with the same DATAID.
			DeleteObjectRequest request = new DeleteObjectRequest(xmlRequest.Object.Type, xmlRequest.Object.ID);

			ObjectManager_DeleteObject_Reply xmlReply = (await deleteObjectRegistration(request, cancellationTokenSource.Token)).ToXml(xmlRequest.DATAID);

			await SendReplyAsync(xmlReply);
		}

		#endregion

		/// <summary>
		/// Null until the matching Register method sets it. Each field is read once per incoming
		/// request by its Process method.
		/// </summary>
		private Func<GetAttributesRequest, CancellationToken, Task<GetAttributesResponse>> getAttributeRegistration;
		private Func<SetAttributesRequest, CancellationToken, Task<SetAttributesResponse>> setAttributeRegistration;
		private Func<CreateObjectRequest, CancellationToken, Task<CreateObjectResponse>> createObjectRegistration;
		private Func<DeleteObjectRequest, CancellationToken, Task<DeleteObjectResponse>> deleteObjectRegistration;

		/// <summary>
		/// One source for the lifetime of the instance. Its Token is passed to every registered
		/// handler, and this class itself only reads Token and disposes the source.
		/// </summary>
		private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
	}
}
