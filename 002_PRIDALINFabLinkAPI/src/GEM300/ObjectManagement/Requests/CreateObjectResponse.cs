using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Response to a <see cref="CreateObjectRequest"/>.
    /// </summary>
    public sealed class CreateObjectResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Acknowledge is passed to the base unchanged; errors are added through the base
        /// ErrorList.
        /// </summary>
        public CreateObjectResponse(bool acknowledge):base(acknowledge)
        { }
    }
}
