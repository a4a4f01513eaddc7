namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System;
    using System.Collections.Generic;
    using PRIDALIN.FabLink.API.GEM300.Common;
    using PRIDALIN.FabLink.API.Internal.Messages;

    /// <summary>
    /// Represents the response to the synchronize substrate location request.
    /// </summary>
    public class SynchronizeSubstrateResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizeSubstrateResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">if set to <c>true</c> [acknowledge].</param>
        /// <param name="substrateIdentifier">The substrate identifier.</param>
        public SynchronizeSubstrateResponse(bool acknowledge, string substrateIdentifier)
            : base(acknowledge)
        {
            // Only the substrate identifier is required; a null value throws, but an empty string
            // is accepted.
            this.SubstrateIdentifier = substrateIdentifier ?? throw new ArgumentNullException(nameof(substrateIdentifier));
            // The string members start as empty strings, not null, so a response built without
            // FromRequest still reads as blank text.
            this.AcquiredIdentifier = string.Empty;
            this.BatchLocationIdentifier = string.Empty;
            this.Destination = string.Empty;
            this.LotId = string.Empty;
            this.LocationIdentifier = string.Empty;
            this.Source = string.Empty;
            // History has no setter; callers add entries to this list, which always exists.
            this.History = new List<SubstrateHistoryEntry>();
            this.PositionInBatch = string.Empty;
        }

        /// <summary>
        /// Gets or sets the batch location identifier.
        /// </summary>
        public string BatchLocationIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the acquired identifier.
        /// </summary>
        public string AcquiredIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// Gets the history.
        /// </summary>
        public IList<SubstrateHistoryEntry> History { get; }

        /// <summary>
        /// Gets or sets the ID reading state.
        /// </summary>
        public SubstrateIdReadingState? IdReadingState { get; set; }

        /// <summary>
        /// Gets or sets the location identifier.
        /// </summary>
        public string LocationIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the lot identifier.
        /// </summary>
        public string LotId { get; set; }

        /// <summary>
        /// Gets or sets the material status.
        /// </summary>
        public byte? MaterialStatus { get; set; }

        /// <summary>
        /// Gets or sets the position in batch.
        /// </summary>
        public string PositionInBatch { get; set; }

        /// <summary>
        /// Gets or sets the processing state.
        /// </summary>
        public SubstrateProcessingState ProcessingState { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets the substrate identifier.
        /// </summary>
        public string SubstrateIdentifier { get; }

        /// <summary>
        /// Gets or sets the state of the transport.
        /// </summary>
        public SubstrateTransportState TransportState { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public byte? Type { get; set; }

        /// <summary>
        /// Gets or sets the usage.
        /// </summary>
        public byte? Usage { get; set; }

        /// <summary>
        /// Builds the response response using the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        /// <exception cref="System.ArgumentNullException">request</exception>
        public static SynchronizeSubstrateResponse FromRequest(SynchronizeSubstrateRequest request)
        {
            // The response is acknowledged with true and copies every scalar member; any member
            // that is null in the request overwrites the empty-string default.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Prepare response
            var response = new SynchronizeSubstrateResponse(true, request.SubstrateIdentifier)
            {
                BatchLocationIdentifier = request.BatchLocationIdentifier,
                AcquiredIdentifier = request.AcquiredIdentifier,
                Destination = request.Destination,
                IdReadingState = request.IdReadingState,
                LocationIdentifier = request.LocationIdentifier,
                LotId = request.LotId,
                MaterialStatus = request.MaterialStatus,
                PositionInBatch = request.PositionInBatch,
                ProcessingState = request.ProcessingState,
                Source = request.Source,
                TransportState = request.TransportState,
                Type = request.Type,
                Usage = request.Usage
            };

            // Add History
            request.History.ForEach(x => response.History.Add(x));

            // Return response
            return response;
        }
    }
}
