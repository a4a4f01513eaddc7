using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Response to a <see cref="DeleteObjectRequest"/>.
    /// </summary>
    public sealed class DeleteObjectResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Acknowledge is passed to the base unchanged.
        /// </summary>
        public DeleteObjectResponse(bool acknowledge):base(acknowledge)
        { }
    }
}
