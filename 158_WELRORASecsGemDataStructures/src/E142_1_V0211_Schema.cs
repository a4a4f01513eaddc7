using System.Xml.Serialization;

// XmlSerializer classes of the SEMI E142-1 V0211 substrate map document ("MapData"), as 158 and
// 099 read and write it: substrates, substrate maps with their overlays, and the bin code map of
// an overlay. Elements the program does not use are skipped on reading.
namespace WELRORA.E142_1_V0211_Schema
{
    internal static class E142Namespace
    {
        internal const string V0211 = "urn:semi-org:xsd.E142-1.V0211.SubstrateMap";
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    [XmlRoot("MapData", Namespace = E142Namespace.V0211, IsNullable = false)]
    public class MapDataType
    {
        [XmlArrayItem("Substrate", IsNullable = false)]
        public SubstrateType[] Substrates { get; set; }

        [XmlArrayItem("SubstrateMap", IsNullable = false)]
        public SubstrateMapType[] SubstrateMaps { get; set; }
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public class SubstrateType
    {
        /// <summary>The attribute SubstrateType (the member cannot carry the class name).</summary>
        [XmlAttribute("SubstrateType")]
        public SubstrateTypeEnum SubstrateType1 { get; set; }

        [XmlAttribute]
        public string SubstrateId { get; set; }
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public class SubstrateMapType
    {
        [XmlElement("Overlay")]
        public OverlayType[] Overlay { get; set; }

        [XmlAttribute]
        public SubstrateTypeEnum SubstrateType { get; set; }

        [XmlAttribute]
        public string SubstrateId { get; set; }

        [XmlAttribute]
        public string OriginLocation { get; set; }
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public class OverlayType
    {
        /// <summary>The maps of the overlay; the program reads and writes its bin code map.</summary>
        [XmlElement("BinCodeMap", typeof(BinCodeMapType))]
        public object[] Items { get; set; }

        [XmlAttribute]
        public string MapName { get; set; }
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public class BinCodeMapType
    {
        [XmlArrayItem("BinDefinition", IsNullable = false)]
        public BinDefinitionType[] BinDefinitions { get; set; }

        /// <summary>One element a row of cells, one character a cell.</summary>
        [XmlElement("BinCode")]
        public BinCodeType[] BinCode { get; set; }

        [XmlAttribute]
        public BinTypeEnum BinType { get; set; }

        [XmlAttribute]
        public MapTypeEnum MapType { get; set; }

        [XmlAttribute]
        public string NullBin { get; set; }
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public class BinCodeType
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public class BinDefinitionType
    {
        [XmlAttribute]
        public string BinCode { get; set; }

        [XmlAttribute]
        public string BinDescription { get; set; }
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public enum SubstrateTypeEnum
    {
        Wafer,
        Frame,
        Strip,
        Tray,
        Type2Data,
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public enum BinTypeEnum
    {
        Hard,
        Soft,
    }

    [XmlType(Namespace = E142Namespace.V0211)]
    public enum MapTypeEnum
    {
        ProcessResult,
    }
}
