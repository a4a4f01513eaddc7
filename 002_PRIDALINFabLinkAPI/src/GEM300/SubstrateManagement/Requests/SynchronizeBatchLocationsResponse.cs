namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System;
    using System.Collections.Generic;
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Represents the response to the synchronize batch substrate locations request.
    /// </summary>
    public class SynchronizeBatchLocationsResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizeBatchLocationsResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">if set to <c>true</c> the request is acknowledged.</param>
        /// <param name="batchLocations">The batch locations.</param>
        public SynchronizeBatchLocationsResponse(bool acknowledge, IEnumerable<BatchLocation> batchLocations)
            : base(acknowledge)
        {
            // The same sequence instance is passed on, so the response sees any later change in
            // the request's source collection.
            this.BatchLocations = batchLocations;
        }

        /// <summary>
        /// Gets the batch locations.
        /// </summary>
        /// <value>
        /// The batch locations.
        /// </value>
        public IEnumerable<BatchLocation> BatchLocations { get; set; }

        /// <summary>
        /// Builds the response response using the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>
        /// The response
        /// </returns>
        /// <exception cref="System.ArgumentNullException">request</exception>
        public static SynchronizeBatchLocationsResponse FromRequest(SynchronizeBatchLocationsRequest request)
        {
            // The response always acknowledges with true and echoes the request's locations
            // unchanged.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Return response
            return new SynchronizeBatchLocationsResponse(true, request.BatchLocations);
        }
    }
}
