using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a response to a <see cref="DeleteProcessJobRequest"/>.
    /// </summary>
    public sealed class DeleteProcessJobResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Carries no job identifier; acknowledge is passed to the base unchanged.
        /// </summary>
        public DeleteProcessJobResponse(bool acknowledge):base(acknowledge)
        { }      
    }
}
