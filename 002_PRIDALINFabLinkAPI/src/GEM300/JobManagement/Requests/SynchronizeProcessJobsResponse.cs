using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.Internal.Messages;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents response for the <see cref="SynchronizeProcessJobsRequest"/>.
    /// </summary>
    public class SynchronizeProcessJobsResponse
    {
        /// <summary>
        /// Creates a response for a synchronize request.  This is used when synchronization is enabled in <see cref="JobSynchronizeOptions"/>.
        /// </summary>
        /// <param name="request">The request to create the response for.</param>
        public static SynchronizeProcessJobsResponse FromRequest(SynchronizeProcessJobsRequest request)
        {
            // A null request throws; a null process job dictionary inside it is not checked here.
            if (request == null)
                throw new System.ArgumentNullException(nameof(request));

            var response = new SynchronizeProcessJobsResponse();
            // Copies entries into the reply's own dictionary, while the data objects stay shared
            // with the request. Acknowledge keeps its default value.
            request.ProcessJobs.ForEach(x =>
            {
                response.ProcessJobs[x.Key] = x.Value;
            });

            return response;
        }

        /// <summary>
        /// Gets or sets the acknowledge result of the synchronize. 
        /// </summary>
        /// <remarks>
        /// All current implementations use enumerations cast to <see cref="ushort"/>.
        /// <see cref="SynchronizationAcknowledge"/> values below 32,768 are reserved for SEMI standard messages.
        /// <see cref="SynchronizationAcknowledge"/> values greater than 32,767 are available for user-defined ACK values.
        /// </remarks>
        public SynchronizationAcknowledge Acknowledge { get; set; }

        /// <summary>
        /// Gets the collection of process jobs data to synchronize.
        /// </summary>
        public IDictionary<string, SynchronizeProcessJobsData> ProcessJobs { get; } = new Dictionary<string, SynchronizeProcessJobsData>();
    }
}
