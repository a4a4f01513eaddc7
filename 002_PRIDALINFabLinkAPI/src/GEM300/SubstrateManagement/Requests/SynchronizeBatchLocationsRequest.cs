namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents the request to synchronize the batch substrate locations view.
    /// </summary>
    public class SynchronizeBatchLocationsRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizeBatchLocationsRequest"/> class.
        /// </summary>
        /// <param name="batchLocations">The batch locations.</param>
        internal SynchronizeBatchLocationsRequest(IEnumerable<BatchLocation> batchLocations)
        {
            // The sequence is stored as given, without a copy, a null check or enumeration, so a
            // lazy query runs each time it is read.
            this.BatchLocations = batchLocations;
        }

        /// <summary>
        /// Gets the batch locations.
        /// </summary>
        /// <value>
        /// The batch locations.
        /// </value>
        public IEnumerable<BatchLocation> BatchLocations { get; }
    }
}
