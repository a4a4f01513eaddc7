/*
 * Mutable record of one substrate's identifiers, states, location path, batch position, history
 * and optional material attributes.
 */
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement
{
    public class Substrate
    {
        public Substrate()
        {
            // Only these four strings start as empty. AcquiredIdentifier, BatchLocationIdentifier,
            // PositionInBatch and LotId stay null until set.
            Destination = Source = LocationIdentifier = SubstrateIdentifier = string.Empty;
        }

        public string SubstrateIdentifier { get; set; }
        public SubstrateTransportState TransportState { get; set; }
        public SubstrateProcessingState ProcessingState { get; set; }
        public string LocationIdentifier { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public SubstrateIdReadingState IdReadingState { get; set; }
        public string AcquiredIdentifier { get; set; }
        public string BatchLocationIdentifier { get; set; }
        public string PositionInBatch { get; set; }
        /// <summary>
        /// Starts as an empty list, but the public setter lets a caller replace it.
        /// </summary>
        public IList<SubstrateHistoryEntry> History { get; set; } = new List<SubstrateHistoryEntry>();
        /// <summary>
        /// These nullable byte attributes stay null until a value is assigned.
        /// </summary>
        public byte? MaterialStatus { get; set; }
        public string LotId { get; set; }
        public byte? Usage { get; set; }
        public byte? Type { get; set; }
    }
}
