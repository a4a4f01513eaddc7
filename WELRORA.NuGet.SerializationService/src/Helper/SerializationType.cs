namespace WELRORA.NuGet.SerializationService.Helper
{
    /// <summary>
    /// The format a serialization service writes and reads. Json is indented Json.NET text, Xml
    /// is the .NET XmlSerializer, Binary is BSON (binary JSON). Some callers name Json and Binary
    /// differently; those names are one value.
    /// </summary>
    public enum SerializationType
    {
        Json,
        Xml,
        Binary,
        NewtonSoftJson = Json,
        BinarySerialization = Binary,
    }
}
