namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using System;
    using System.Collections.Generic;
    using PRIDALIN.FabLink.API.GEM300.Common;
    using PRIDALIN.FabLink.API.Internal.Messages;

    /// <summary>
    ///      Synchronize Carriers response.
    /// </summary>
    public class SynchronizeCarriersResponse
    {
        /// <summary>
        ///  Gets all the carriers and their data.
        /// </summary>
        public IDictionary<string, SynchronizeCarrierData> Carriers { get; } = new Dictionary<string, SynchronizeCarrierData>();

        /// <summary>
        /// Gets or sets the acknowledge.
        /// </summary>
        /// <value>
        /// The acknowledge.
        /// </value>
        public SynchronizationAcknowledge Acknowledge { get; set; }

        /// <summary>
        /// Creates a response based on given request.
        /// </summary>
        /// <returns>A response with the data based on the given request.</returns>
        /// <param name="request">The request.</param>
        public static SynchronizeCarriersResponse FromRequest(SynchronizeCarriersRequest request)
        {
            // Guard for a null request. A request whose Carriers is null would still fail later at
            // the ForEach.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var response = new SynchronizeCarriersResponse();

            // Copies entries into the response's own dictionary; the indexer overwrites rather
            // than throws, so later duplicates win. The data objects themselves are shared, not
            // cloned.
            request.Carriers.ForEach(
                x =>
                {
                    response.Carriers[x.Key] = x.Value;
                });

            return response;
        }
    }
}
