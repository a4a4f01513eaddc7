using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a received response to a process job set recipe variable request.
    /// </summary>
    public sealed class SetRecipeVariableResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Creates a process job set recipe variable response.
        /// </summary>
        /// <param name="acknowledge">The acknowledge value as sent from the equipment.</param>
        public SetRecipeVariableResponse(bool acknowledge) : base(acknowledge)
        {
        }

        /// <summary>
        /// Gets the equipment error code list. 
        /// </summary>
        public IList<ReplyError> ErrorCodes { get; } = new List<ReplyError>();
    }
}
