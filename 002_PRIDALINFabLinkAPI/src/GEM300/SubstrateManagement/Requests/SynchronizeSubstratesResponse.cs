namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System;
    using System.Collections.Generic;
    using PRIDALIN.FabLink.API.GEM300.Common;
    using PRIDALIN.FabLink.API.Internal.Messages;

    /// <summary>
    /// Represents the response to the synchronize substrate parameters request.
    /// </summary>
    public class SynchronizeSubstratesResponse
    {
        /// <summary>
        /// Acknowledge is not set by FromRequest, so it keeps the default value of the enum.
        /// </summary>
        public SynchronizationAcknowledge Acknowledge { get; set; }

        /// <summary>
        /// The dictionary is created with the object and has no setter, so callers fill it but
        /// cannot replace it.
        /// </summary>
        public IDictionary<string, SynchronizeSubstrateData> Substrates { get; } = new Dictionary<string, SynchronizeSubstrateData>();

        /// <summary>
        /// Builds the response response using the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        /// <exception cref="System.ArgumentNullException">request</exception>
        public static SynchronizeSubstratesResponse FromRequest(SynchronizeSubstratesRequest request)
        {
            // Writing with the indexer, rather than Add, replaces an existing key instead of
            // throwing on a duplicate.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Prepare response
            var response = new SynchronizeSubstratesResponse();

            // Add substrates
            request.Substrates.ForEach(x => response.Substrates[x.Key] = x.Value);

            // Return response
            return response;
        }
    }
}
