using System.Collections.Generic;
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.Internal.Messages;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Represents a response to <see cref="GetAttributesRequest"/>.
    /// </summary>
    public sealed class GetAttributesResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Materialized to an array so the result does not change if the source sequence does.
        /// </summary>
        private GetAttributesResponse(IEnumerable<ObjectAttributeValues> objectAttributeValuesList, bool acknowledge)
            :base(acknowledge)
        {
            this.ObjectAttributeValues = objectAttributeValuesList.ToArray();          
        }

        /// <summary>
        /// Attribute names and values associated with objects of this type.
        /// This includes only objects that match filtering criteria, if such criteria is specified.
        /// May be empty if no objects of this type are found.
        /// This property is valid if <see cref="ResponseWithErrorBase{T}.IsSuccessful"/> is true.
        /// </summary>
        public IEnumerable<ObjectAttributeValues> ObjectAttributeValues { get; }

        /// <summary>
        /// Creates a response for successful request.
        /// </summary>
        /// <param name="objectAttributeValuesList">Object type attribute values.</param>
        /// <returns>The response. <see cref="ResponseWithErrorBase{T}.IsSuccessful"/>=true</returns>
        public static GetAttributesResponse ForSuccess(IEnumerable<ObjectAttributeValues> objectAttributeValuesList)
        {
            return new GetAttributesResponse(objectAttributeValuesList, true);
        }

        /// <summary>
        /// Creates a response for failed request.
        /// </summary>
        /// <param name="errors">The error response Ids.</param>
        /// <returns>The response. <see cref="ResponseWithErrorBase{T}.IsSuccessful"/>=false
        /// <see cref="ResponseWithErrorBase{T}.Error"/> contains the error. <see cref="ResponseWithErrorBase{T}.ErrorList"/> contains the list of errors.
        /// </returns>
        public static GetAttributesResponse ForFailure(IEnumerable<ReplyError> errors)
        {
            // An empty result on failure lets callers enumerate without a null check.
            var response = new GetAttributesResponse(Enumerable.Empty<ObjectAttributeValues>(),false);

            // An empty errors sequence still gives an unsuccessful response with an empty
            // ErrorList.
            errors.ForEach(error => response.ErrorList.Add(error));

            return response;
        }
    }
}
