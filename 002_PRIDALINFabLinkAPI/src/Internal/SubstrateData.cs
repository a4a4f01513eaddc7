/*
 * Holds the identifiers, locations, optional type, usage and material bytes, states and location
 * history of one substrate as settable properties, the shape the XmlSerializer stores.
 */
using System.Collections.Generic;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement;

namespace PRIDALIN.FabLink.API.Internal
{
    /// <summary>What the tool keeps of a substrate (E90) between runs (persistent storage).</summary>
    public class SubstrateData
    {
        public string LocationIdentifier { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public string LotId { get; set; }
        public string AcquiredIdentifier { get; set; }
        public string BatchLocationIdentifier { get; set; }
        public string PositionInBatch { get; set; }
        public byte? Type { get; set; }
        public byte? Usage { get; set; }
        public byte? MaterialStatus { get; set; }
        public SubstrateProcessingState ProcessingState { get; set; }
        public SubstrateTransportState TransportState { get; set; }
        /// <summary>
        /// IdReadingState is nullable, unlike the processing and transport states, so it can be
        /// absent.
        /// </summary>
        public SubstrateIdReadingState? IdReadingState { get; set; }
        public List<HistoryEntry> History { get; set; } = new List<HistoryEntry>();

        public class HistoryEntry
        {
            public string LocationIdentifier { get; set; }
            /// <summary>
            /// Times in and out are kept as the strings given; nothing here parses or orders them.
            /// </summary>
            public string TimeIn { get; set; }
            public string TimeOut { get; set; }
        }
    }
}
