namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents the request to synchronize substrate locations view.
    /// </summary>
    public class SynchronizeSubstrateLocationsRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizeSubstrateLocationsRequest"/> class.
        /// </summary>
        /// <param name="substrateLocations">The substrate locations.</param>
        internal SynchronizeSubstrateLocationsRequest(IEnumerable<SubstrateLocation> substrateLocations)
        {
            // The collection is kept by reference and is not checked for null or empty.
            this.SubstrateLocations = substrateLocations;
        }

        /// <summary>
        /// Gets the substrate locations.
        /// </summary>
        /// <value>
        /// The substrate locations.
        /// </value>
        public IEnumerable<SubstrateLocation> SubstrateLocations { get; }
    }
}
