using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a received response to a process job create request.
    /// </summary>
    public sealed class ProcessJobCreateResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Creates a process job create response.
        /// </summary>
        /// <param name="jobIdentifier">The identifier of the process job.</param>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public ProcessJobCreateResponse(string jobIdentifier, bool acknowledge) : base(acknowledge) =>
            JobIdentifier = jobIdentifier;

        /// <summary>
        /// Gets the identifier of the associated process job.
        /// </summary>
        public string JobIdentifier { get; }
    }
}
