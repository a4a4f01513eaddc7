/*
 * Holds one substrate's fields as plain settable properties, with no validation.
 * SynchronizeSubstratesRequest keys these objects by substrate ID, and
 * SynchronizeSubstratesResponse.FromRequest puts the same instances into its own dictionary.
 */
namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System.Collections.Generic;

    /// <summary>
    /// Contains data describing a substrate.
    /// </summary>
    public class SynchronizeSubstrateData
    {
        public string BatchLocationIdentifier { get; set; }
        public string AcquiredIdentifier { get; set; }
        public string Destination { get; set; }
        /// <summary>
        /// History has no initial value, so it stays null until a caller sets it.
        /// </summary>
        public IEnumerable<SubstrateHistoryEntry> History { get; set; }
        public SubstrateIdReadingState? IdReadingState { get; set; }
        public string LocationIdentifier { get; set; }
        public string LotId { get; set; }
        public byte? MaterialStatus { get; set; }
        public string PositionInBatch { get; set; }
        public SubstrateProcessingState ProcessingState { get; set; }
        public string Source { get; set; }
        public SubstrateTransportState TransportState { get; set; }
        public byte? Type { get; set; }
        public byte? Usage { get; set; }
    }
}
