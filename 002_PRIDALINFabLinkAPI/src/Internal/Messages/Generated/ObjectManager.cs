// Object services messages (E39) between the tool, FabLink's object manager and the host, written
// by hand in place of the xsd-generated classes (see MessageBase.cs).
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    /// <summary>
    /// Each request type has its own single-member enum as the type of its Name attribute. Because
    /// that member is value 0, a new request's Name is already correct without being set.
    /// XmlSerializer and GetName both yield the member's text, such as "SetAttributes". The text
    /// alone does not give the direction: GetAttributes and CreateObject each appear both here and
    /// in the host-to-tool enums. Only the request's class tells those apart.
    /// </summary>
    public enum ObjectManager_GetAttributesFromFabLink_RequestName { GetAttributes }
    public enum ObjectManager_SetAttributesInFabLink_RequestName { SetAttributes }
    public enum ObjectManager_CreateObjectInFabLink_RequestName { CreateObject }
    public enum ObjectManager_DeleteObject_RequestName { DeleteObject }
    public enum ObjectManager_GetAttributesFromHost_RequestName { GetAttributesFromHost }
    public enum ObjectManager_GetAttributeNamesFromHost_RequestName { GetAttributeNamesFromHost }
    public enum ObjectManager_CreateObjectOnHost_RequestName { CreateObjectOnHost }
    public enum ObjectManager_SetAttributesOnHost_RequestName { SetAttributesOnHost }
    public enum ObjectManager_GetAttributes_OmToTool_RequestName { GetAttributes }
    public enum ObjectManager_SetAttribute_OmToTool_RequestName { SetAttribute }
    public enum ObjectManager_CreateObject_OmToTool_RequestName { CreateObject }

    /// <summary>One object: its type, identifier and the attributes asked for or given.</summary>
    public class ObjectManager_Object
    {
        /// <summary>
        /// Type and ID are written as attributes of the object's element, and a string left null is
        /// left out of the XML.
        /// </summary>
        [XmlAttribute] public string Type { get; set; }
        [XmlAttribute] public string ID { get; set; }
        /// <summary>
        /// Written as an AttributeList element wrapping one Attribute element per entry. Every
        /// XmlArrayItem list in these classes follows this pattern: the wrapper takes the
        /// property's name and each item takes the given name.
        /// </summary>
        [XmlArrayItem("Attribute")] public ObjectManager_AttributeNode[] AttributeList { get; set; }
    }

    /// <summary>
    /// Names one existing object by ID only. Arrays of these in the object filters pick the
    /// instances a request applies to.
    /// </summary>
    public class ObjectManager_ObjectInstance { [XmlAttribute] public string ID { get; set; } }

    /// <summary>
    /// Carries only an attribute's name, with no value. It lists the attributes a GetAttributes
    /// request wants back, and in the GetAttributeNamesFromHost reply it lists the names returned
    /// per object type.
    /// </summary>
    public class ObjectManager_RequestedAttribute { [XmlAttribute] public string Name { get; set; } }

    /// <summary>
    /// One condition of a GetAttributes filter: the attribute Name, its Relationship text and the
    /// value held in Item.
    /// </summary>
    public class ObjectManager_FilterAttribute
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Relationship { get; set; }
        /// <summary>
        /// Item is written as an Element child when it holds a Secs_Element and as a List child
        /// when it holds a Secs_List. XmlSerializer cannot write any other type in this property,
        /// so only those two may be assigned.
        /// </summary>
        [XmlElement("Element", typeof(Secs_Element))]
        [XmlElement("List", typeof(Secs_List))]
        public object Item { get; set; }
    }

    /// <summary>
    /// Selects the objects a GetAttributes request reads by owner, object type, named instances and
    /// filter conditions.
    /// </summary>
    public class ObjectManager_GetAttributesObjectFilter
    {
        [XmlAttribute] public string OwnerSpecifier { get; set; }
        [XmlAttribute] public string ObjectType { get; set; }
        [XmlArrayItem("Object")] public ObjectManager_ObjectInstance[] ObjectInstances { get; set; }
        [XmlArrayItem("Attribute")] public ObjectManager_FilterAttribute[] FilterAttributes { get; set; }
    }

    /// <summary>
    /// Shared by the tool's GetAttributesFromHost request and the host's GetAttributes request to
    /// the tool, so both directions carry the same filter and requested-attribute lists.
    /// </summary>
    public class ObjectManager_GetAttributesRequest
    {
        public ObjectManager_GetAttributesObjectFilter ObjectFilter { get; set; }
        [XmlArrayItem("Attribute")] public ObjectManager_RequestedAttribute[] RequestedAttributes { get; set; }
    }

    /// <summary>
    /// Same as the GetAttributes filter but with no FilterAttributes, so a set on the host chooses
    /// objects only by owner, type and instances.
    /// </summary>
    public class ObjectManager_SetAttributesObjectFilter
    {
        [XmlAttribute] public string OwnerSpecifier { get; set; }
        [XmlAttribute] public string ObjectType { get; set; }
        [XmlArrayItem("Object")] public ObjectManager_ObjectInstance[] ObjectInstances { get; set; }
    }

    /// <summary>
    /// Groups the object filter with AttributeValues, the attributes to write, which is wrapped in
    /// an AttributeValues element with one Attribute child per entry.
    /// </summary>
    public class ObjectManager_SetAttributesOnHostRequest
    {
        public ObjectManager_SetAttributesObjectFilter ObjectFilter { get; set; }
        [XmlArrayItem("Attribute")] public ObjectManager_AttributeNode[] AttributeValues { get; set; }
    }

    public class ObjectManager_GetAttributeNamesFromHost_RequestGetAttributeNamesRequest
    {
        [XmlAttribute] public string OwnerSpecifier { get; set; }
        /// <summary>
        /// XmlElement on an array writes no wrapper, so each entry becomes an ObjectType element
        /// directly inside the request element. The reply's ObjectTypes list, by contrast, is
        /// wrapped.
        /// </summary>
        [XmlElement("ObjectType")] public ObjectManager_GetAttributeNamesFromHost_RequestGetAttributeNamesRequestObjectType[] ObjectType { get; set; }
    }

    public class ObjectManager_GetAttributeNamesFromHost_RequestGetAttributeNamesRequestObjectType { [XmlAttribute] public string Name { get; set; } }

    // Requests of the tool to FabLink's object manager.
    public class ObjectManager_GetAttributesFromFabLink_Request : RequestBase { [XmlAttribute] public ObjectManager_GetAttributesFromFabLink_RequestName Name { get; set; } public ObjectManager_Object Object { get; set; } }
    /// <summary>
    /// Set and create each send one ObjectManager_Object, with its type, ID and attribute list, to
    /// FabLink's object manager.
    /// </summary>
    public class ObjectManager_SetAttributesInFabLink_Request : RequestBase { [XmlAttribute] public ObjectManager_SetAttributesInFabLink_RequestName Name { get; set; } public ObjectManager_Object Object { get; set; } }
    public class ObjectManager_CreateObjectInFabLink_Request : RequestBase { [XmlAttribute] public ObjectManager_CreateObjectInFabLink_RequestName Name { get; set; } public ObjectManager_Object Object { get; set; } }
    /// <summary>Deletes an object; the tool sends it to FabLink and the host sends it to the tool.</summary>
    public class ObjectManager_DeleteObject_Request : RequestBase { [XmlAttribute] public ObjectManager_DeleteObject_RequestName Name { get; set; } public ObjectManager_Object Object { get; set; } }

    // Requests of the tool to the host.
    public class ObjectManager_GetAttributesFromHost_Request : RequestBase { [XmlAttribute] public ObjectManager_GetAttributesFromHost_RequestName Name { get; set; } public ObjectManager_GetAttributesRequest GetAttributesRequest { get; set; } }
    public class ObjectManager_GetAttributeNamesFromHost_Request : RequestBase { [XmlAttribute] public ObjectManager_GetAttributeNamesFromHost_RequestName Name { get; set; } public ObjectManager_GetAttributeNamesFromHost_RequestGetAttributeNamesRequest GetAttributeNamesRequest { get; set; } }
    /// <summary>
    /// Sends one object, with its type, ID and attributes, for the host to create.
    /// </summary>
    public class ObjectManager_CreateObjectOnHost_Request : RequestBase { [XmlAttribute] public ObjectManager_CreateObjectOnHost_RequestName Name { get; set; } public ObjectManager_Object Object { get; set; } }
    public class ObjectManager_SetAttributesOnHost_Request : RequestBase { [XmlAttribute] public ObjectManager_SetAttributesOnHost_RequestName Name { get; set; } public ObjectManager_SetAttributesOnHostRequest SetAttributesOnHostRequest { get; set; } }

    // Requests of the host to the tool.
    public class ObjectManager_GetAttributes_OmToTool_Request : RequestBase { [XmlAttribute] public ObjectManager_GetAttributes_OmToTool_RequestName Name { get; set; } public ObjectManager_GetAttributesRequest GetAttributesRequest { get; set; } }
    /// <summary>
    /// The host's set and create requests carry one ObjectManager_Object, the same shape as the
    /// tool's requests to FabLink. The Name text here is SetAttribute in the singular, while the
    /// FabLink request's is SetAttributes.
    /// </summary>
    public class ObjectManager_SetAttribute_OmToTool_Request : RequestBase { [XmlAttribute] public ObjectManager_SetAttribute_OmToTool_RequestName Name { get; set; } public ObjectManager_Object Object { get; set; } }
    public class ObjectManager_CreateObject_OmToTool_Request : RequestBase { [XmlAttribute] public ObjectManager_CreateObject_OmToTool_RequestName Name { get; set; } public ObjectManager_Object Object { get; set; } }

    // Replies. Each answers the request of the same name, with the request's DATAID.
    public class ObjectManager_GetAttributesFromFabLink_Reply : ReplyWithErrorListBase { [XmlArrayItem("Attribute")] public ObjectManager_AttributeNode[] Attributes { get; set; } }
    /// <summary>
    /// These two replies add no members of their own beyond their base.
    /// </summary>
    public class ObjectManager_SetAttributesInFabLink_Reply : ReplyWithErrorListBase { }
    public class ObjectManager_CreateObjectInFabLink_Reply : ReplyWithErrorListBase { }
    /// <summary>
    /// Repeats the request's Name by reusing the request's enum, so it is written as
    /// Name="DeleteObject". The host-to-tool replies at the end do the same.
    /// </summary>
    public class ObjectManager_DeleteObject_Reply : ReplyWithErrorListBase { [XmlAttribute] public ObjectManager_DeleteObject_RequestName Name { get; set; } }
    /// <summary>
    /// Objects is wrapped in an Objects element with one Object child per entry, and the
    /// SetAttributesOnHost reply has the same shape.
    /// </summary>
    public class ObjectManager_GetAttributesFromHost_Reply : ReplyWithErrorListBase { [XmlArrayItem("Object")] public ObjectManager_ResultObject[] Objects { get; set; } }
    public class ObjectManager_CreateObjectOnHost_Reply : ReplyWithErrorListBase { }
    public class ObjectManager_SetAttributesOnHost_Reply : ReplyWithErrorListBase { [XmlArrayItem("Object")] public ObjectManager_ResultObject[] Objects { get; set; } }
    /// <summary>
    /// This list is wrapped, as an ObjectTypes element with ObjectType children, unlike the
    /// unwrapped ObjectType elements of the request.
    /// </summary>
    public class ObjectManager_GetAttributeNamesFromHost_Reply : ReplyWithErrorListBase { [XmlArrayItem("ObjectType")] public ObjectManager_GetAttributeNamesFromHost_ReplyObjectType[] ObjectTypes { get; set; } }
    public class ObjectManager_GetAttributeNamesFromHost_ReplyObjectType
    {
        [XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// Attribute entries are written directly under their ObjectType with no wrapper, and each
        /// carries a name only.
        /// </summary>
        [XmlElement("Attribute")] public ObjectManager_RequestedAttribute[] Attribute { get; set; }
    }
    /// <summary>
    /// Reuses the request enum, so the reply's Name is written as GetAttributes, the same text as
    /// the request it answers.
    /// </summary>
    public class ObjectManager_GetAttributes_OmToTool_Reply : ReplyWithErrorListBase { [XmlAttribute] public ObjectManager_GetAttributes_OmToTool_RequestName Name { get; set; } }
    public class ObjectManager_SetAttribute_OmToTool_Reply : ReplyWithErrorListBase { [XmlAttribute] public ObjectManager_SetAttribute_OmToTool_RequestName Name { get; set; } }
    public class ObjectManager_CreateObject_OmToTool_Reply : ReplyWithErrorListBase { [XmlAttribute] public ObjectManager_CreateObject_OmToTool_RequestName Name { get; set; } }
}
