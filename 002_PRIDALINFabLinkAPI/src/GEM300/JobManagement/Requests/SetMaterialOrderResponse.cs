using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a received response for a process job material order request.
    /// </summary>
    public sealed class SetMaterialOrderResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Creates an instance of the <see cref="SetMaterialOrderResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">The acknowledge value as sent from the equipment.</param>
        public SetMaterialOrderResponse(bool acknowledge) : base(acknowledge)
        {
        }
    }
}
