/*
 * Lets an object be handed the server it uses for XML deserialization.
 */
namespace WELRORA.CondorSigma
{
    public interface IClient4IXmlDeserializationSupport
    {
        void SetDeserializationSupportServer(IXmlDeserializationSupport DeserializationSupportServer);
    }
}
