namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIDALIN.FabLink.API.Internal;

    /// <summary>
    /// Represents the request to synchronize the substrate location view.
    /// </summary>
    public class SynchronizeSubstrateRequest
    {
        /// <summary>
        /// data and data.History must not be null, because History is read with Select, which
        /// throws on null.
        /// </summary>
        internal SynchronizeSubstrateRequest(string substrateIdentifier, SubstrateData data)
        {
            this.SubstrateIdentifier = substrateIdentifier;
            this.BatchLocationIdentifier = data.BatchLocationIdentifier;
            this.AcquiredIdentifier = data.AcquiredIdentifier;
            this.Destination = data.Destination;
            // Each history entry is rebuilt as a new object holding its location, time in and time
            // out, and ToList makes the copy at once. Later changes to the source entries
            // therefore do not reach this request.
            this.History = data.History.Select(x => new SubstrateHistoryEntry(x.LocationIdentifier, x.TimeIn) { TimeOut = x.TimeOut }).ToList();
            this.IdReadingState = data.IdReadingState;
            this.LocationIdentifier = data.LocationIdentifier;
            this.LotId = data.LotId;
            this.MaterialStatus = data.MaterialStatus;
            this.PositionInBatch = data.PositionInBatch;
            this.ProcessingState = data.ProcessingState;
            this.Source = data.Source;
            this.TransportState = data.TransportState;
            this.Type = data.Type;
            this.Usage = data.Usage;
        }

        /// <summary>
        /// Gets the batch location identifier.
        /// </summary>
        public string BatchLocationIdentifier { get; }

        /// <summary>
        /// Gets the acquired identifier.
        /// </summary>
        public string AcquiredIdentifier { get; }

        /// <summary>
        /// Gets the destination.
        /// </summary>
        public string Destination { get; }

        /// <summary>
        /// Gets the history.
        /// </summary>
        public IList<SubstrateHistoryEntry> History { get; }

        /// <summary>
        /// Gets the ID reading state.
        /// </summary>
        public SubstrateIdReadingState? IdReadingState { get; }

        /// <summary>
        /// Gets the location identifier.
        /// </summary>
        public string LocationIdentifier { get; }

        /// <summary>
        /// Gets the lot identifier.
        /// </summary>
        public string LotId { get; }

        /// <summary>
        /// Gets the material status.
        /// </summary>
        public byte? MaterialStatus { get; }

        /// <summary>
        /// Gets the position in batch.
        /// </summary>
        public string PositionInBatch { get; }

        /// <summary>
        /// Gets the processing state.
        /// </summary>
        public SubstrateProcessingState ProcessingState { get; }

        /// <summary>
        /// Gets the source.
        /// </summary>
        public string Source { get; }

        /// <summary>
        /// Gets the substrate identifier.
        /// </summary>
        public string SubstrateIdentifier { get; }

        /// <summary>
        /// Gets the state of the transport.
        /// </summary>
        public SubstrateTransportState TransportState { get; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public byte? Type { get; }

        /// <summary>
        /// Gets the usage.
        /// </summary>
        public byte? Usage { get; }
    }
}
