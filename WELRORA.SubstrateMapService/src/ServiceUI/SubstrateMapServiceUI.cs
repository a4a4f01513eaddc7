using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using WELRORA.E142_1_V0211_Schema;
using WELRORA.SecsGemDataStructures;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SubstrateMapService.ServiceUI
{
    /// <summary>
    /// Keeps the E142 map document the host sent for the current substrate and the cell matrix read
    /// from it. The processed matrix set for reporting goes back to the host as the bin code map of
    /// that document, with the bin codes of a tested and of a skipped unit as its definitions.
    /// </summary>
    public class SubstrateMapServiceUI : ISubstrateMapServiceUI
    {
        private List<char> _bincodePriorities = new List<char>();
        private char? _bincodeForTest;
        private char? _bincodeForSkip;
        private MapDataType _currentMapDocument;
        private ISubstrateMapData _currentSubstrateMapData;
        private ISubstrateMapData _substrateMapDataForReporting;

        public void SetCurrentSubstrateMapString(string id, string substrateMapString)
        {
            MapDataType mapDocument = MapData.ReadMapDataTypeFromXmlMultipleNamespaces(substrateMapString, id);
            _currentSubstrateMapData = MapData.ParseE142MapData(mapDocument, id, _bincodePriorities);
            _currentMapDocument = mapDocument;
        }

        public string CreateSubstrateMapStringFromSubstrateMapDataToReport()
        {
            string[] bincodeRows = StripmapData.BincodeArrayStringFromBincodeMatrix(_substrateMapDataForReporting);
            if (bincodeRows == null || _currentMapDocument == null)
            {
                return null;
            }

            var tested = new BinDefinition { Bincode = _bincodeForTest.Value, Name = "Inspect bin" };
            var skipped = new BinDefinition { Bincode = _bincodeForSkip.Value, Name = "Non-inspect bin" };
            MapData.OverWriteBincodeMap(_currentMapDocument, MapData.BincodeStringsToBitmapType(bincodeRows, tested, skipped));
            using (var text = new StringWriter())
            {
                new XmlSerializer(typeof(MapDataType)).Serialize(text, _currentMapDocument);
                return text.ToString();
            }
        }

        public void InitializeBincodes(List<char> bincodePriorities, char? bincodeForTest, char? bincodeForSkip)
        {
            _bincodePriorities = bincodePriorities ?? new List<char>();
            _bincodeForTest = bincodeForTest;
            _bincodeForSkip = bincodeForSkip;
        }

        public List<char> GetBincodePriorities() => _bincodePriorities;

        public char? GetBincodeForTest() => _bincodeForTest;

        public char? GetBincodeForSkip() => _bincodeForSkip;

        public ISubstrateMapData GetCurrentSubstrateMapData() => _currentSubstrateMapData;

        public void SetSubstrateMapDataForReporting(ISubstrateMapData substrateMapData)
        {
            _substrateMapDataForReporting = substrateMapData;
        }
    }
}
