using System.Collections.Generic;
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.Internal.Messages;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Represents a response to <see cref="GetAttributeNamesRequest"/>.
    /// </summary>
    public sealed class GetAttributeNamesResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// The sequence is materialized once so later enumeration does not rerun a deferred query.
        /// </summary>
        private GetAttributeNamesResponse(IEnumerable<ObjectTypeAttributeNames> objectTypeAttributeNamesList, bool acknowledge)
            :base(acknowledge)
        {
            this.ObjectTypeAttributeNamesList = objectTypeAttributeNamesList.ToArray();          
        }

        /// <summary>
        /// The names of the object types for which attribute names are queried.
        /// This property is valid if <see cref="ResponseWithErrorBase{T}.IsSuccessful"/> is true.
        /// </summary>
        public IEnumerable<ObjectTypeAttributeNames> ObjectTypeAttributeNamesList { get; }

        /// <summary>
        /// Creates a response for successful request.
        /// </summary>
        /// <param name="objectTypeAttributeNamesList">Object type attribute names.</param>
        /// <returns>The response. <see cref="ResponseWithErrorBase{T}.IsSuccessful"/>=true</returns>
        public static GetAttributeNamesResponse ForSuccess(IEnumerable<ObjectTypeAttributeNames> objectTypeAttributeNamesList)
        {
            return new GetAttributeNamesResponse(objectTypeAttributeNamesList, true);
        }

        /// <summary>
        /// Creates a response for failed request.
        /// </summary>
        /// <param name="errors">The error response Ids.</param>
        /// <returns>The response. <see cref="ResponseWithErrorBase{T}.IsSuccessful"/>=false
        /// <see cref="ResponseWithErrorBase{T}.Error"/> contains the error. <see cref="ResponseWithErrorBase{T}.ErrorList"/> contains the list of errors.
        /// </returns>
        public static GetAttributeNamesResponse ForFailure(IEnumerable<ReplyError> errors)
        {
            // A failed response carries an empty list, never null, so callers can enumerate it
            // without a check.
            var response = new GetAttributeNamesResponse(Enumerable.Empty<ObjectTypeAttributeNames>(), false);

            // Errors are added in order; with an empty sequence the response is unsuccessful but
            // has no errors.
            errors.ForEach(error => response.ErrorList.Add(error));

            return response;
        }
    }

}
