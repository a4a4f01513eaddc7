namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Represents the response to a remove substrate request.
    /// </summary>
    public sealed class RemoveSubstrateResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveSubstrateResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">The remove substrate request acknowledge value.</param>
        public RemoveSubstrateResponse(bool acknowledge)
            : base(acknowledge)
        {
        }
    }
}
