// Written by hand in place of the xsd-generated FabLink message classes, whose schema is not in
// the tree: only the members the managers set and read. Scalars are XML attributes, lists are
// wrapped arrays, as in the generated classes that are still here.
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    /// <summary>What requests and replies share: the DATAID that pairs a reply with its request.</summary>
    public abstract class RequestReplyBase
    {
        [XmlAttribute] public uint DATAID { get; set; }
    }

    public abstract class RequestBase : RequestReplyBase
    {
        /// <summary>The request's Name attribute (the FabLink service it calls) as text.</summary>
        public string GetName() => GetType().GetProperty("Name")?.GetValue(this)?.ToString();
    }

    /// <summary>AckCode 0: the request was carried out; any other value: it was refused.</summary>
    public abstract class ReplyBase : RequestReplyBase
    {
        [XmlAttribute] public byte AckCode { get; set; }
    }

    /// <summary>The answer to a request of a service the tool does not offer.</summary>
    public class UnsupportedServiceReply : ReplyWithErrorListBase
    {
        [XmlAttribute] public string Name { get; set; }
    }
}
