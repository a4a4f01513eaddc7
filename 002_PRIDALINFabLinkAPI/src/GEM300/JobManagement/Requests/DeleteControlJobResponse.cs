using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a response to a <see cref="DeleteControlJobRequest"/>.
    /// </summary>
    public sealed class DeleteControlJobResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Carries no job identifier, unlike the other control job responses.
        /// </summary>
        public DeleteControlJobResponse(bool acknowledge) : base(acknowledge)
        { }
    }
}
