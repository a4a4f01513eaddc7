using System.Xml;

namespace PRIDALIN.FabLink.API.Internal
{
    /// <summary>Untyped handle of a cached <see cref="IXmlSerializer{T}"/>.</summary>
    internal interface IXmlSerializer
    {
    }

    /// <summary>XML text to and from one message or storage type.</summary>
    internal interface IXmlSerializer<T> : IXmlSerializer
    {
        string Serialize(T message);

        T Deserialize(XmlReader xmlReader);

        T Deserialize(string text);
    }
}
