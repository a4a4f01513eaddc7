using System.Collections.Generic;
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Represents a response to a <see cref="SetAttributesRequest"/>.
    /// </summary>
    public sealed class SetAttributesResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Success is derived from errors alone: no errors means IsSuccessful is true, whichever
        /// factory was used.
        /// </summary>
        private SetAttributesResponse(
            IEnumerable<ObjectAttributeValues> objectAttributeValues,
            IEnumerable<ReplyError> errors): base(!errors.Any())
        {
            // Kept as given, not materialized, so a deferred sequence is enumerated each time it
            // is read.
            this.ObjectAttributeValues = objectAttributeValues;

            // Errors is enumerated twice, once for Any and once here.
            foreach(var e in errors)
            {
                this.ErrorList.Add(e);
            }
        }

        /// <summary>
        /// Attribute names and values associated with objects of this type.
        /// Each entry in the list corresponds to one object of the specified type. 
        /// This includes only objects that match filtering criteria, if such criteria is specified.
        /// This property is valid if <see cref="ResponseWithErrorBase{T}.IsSuccessful"/> is true.
        /// </summary>
        public IEnumerable<ObjectAttributeValues> ObjectAttributeValues { get; }
        
        /// <summary>
        /// Creates a successful response.
        /// </summary>
        /// <param name="objectAttributeValues">The modified attribute values.</param>
        /// <returns>The response with <see cref="ResponseWithErrorBase{T}.IsSuccessful"/>=true.</returns>
        public static SetAttributesResponse ForSuccess(IEnumerable<ObjectAttributeValues> objectAttributeValues)
        {
            return new SetAttributesResponse(objectAttributeValues, Enumerable.Empty<ReplyError>());
        }

        /// <summary>
        /// Creates a failure response.
        /// </summary>
        /// <param name="errors">List of errors that occurred while modifying attributes. May be empty if none reported.</param>
        /// <returns>The response with <see cref="ResponseWithErrorBase{T}.IsSuccessful"/>=false unless no errors were passed in.
        /// <see cref="ResponseWithErrorBase{T}.Error"/> is the first error identified in <see cref="ResponseWithErrorBase{T}.ErrorList"/>. 
        /// <see cref="ResponseWithErrorBase{T}.ErrorList"/> will be empty if no errors were passed in.
        /// </returns>
        public static SetAttributesResponse ForFailure(IEnumerable<ReplyError> errors)
        {
            // Passing an empty errors sequence gives a successful response with no attribute
            // values.
            return new SetAttributesResponse(Enumerable.Empty<ObjectAttributeValues>(), errors);
        }
    }
}
