namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System;
    using System.Collections.Generic;
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Represents the response to the synchronize substrate locations request.
    /// </summary>
    public class SynchronizeSubstrateLocationsResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizeSubstrateLocationsResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">if set to <c>true</c> the request is acknowledged.</param>
        /// <param name="substrateLocations">The substrate locations.</param>
        public SynchronizeSubstrateLocationsResponse(bool acknowledge, IEnumerable<SubstrateLocation> substrateLocations)
            : base(acknowledge)
        {
            // The sequence is kept by reference, unlike the batch response, whose property also
            // has a setter.
            this.SubstrateLocations = substrateLocations;
        }

        /// <summary>
        /// Gets the substrate locations.
        /// </summary>
        /// <value>
        /// The substrate locations.
        /// </value>
        public IEnumerable<SubstrateLocation> SubstrateLocations { get; }

        /// <summary>
        /// Builds the response response using the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        /// <exception cref="System.ArgumentNullException">request</exception>
        public static SynchronizeSubstrateLocationsResponse FromRequest(SynchronizeSubstrateLocationsRequest request)
        {
            // The response always acknowledges with true and hands back the request's own location
            // sequence.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Return response
            return new SynchronizeSubstrateLocationsResponse(true, request.SubstrateLocations);
        }
    }
}
