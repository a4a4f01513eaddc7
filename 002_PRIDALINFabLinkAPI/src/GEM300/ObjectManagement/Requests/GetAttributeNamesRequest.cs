using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Represents a request for the attribute names of object types.
    /// </summary>
    public sealed class GetAttributeNamesRequest
    {
        /// <summary>
        /// Constructs a GetAttributeNames request.
        /// </summary>
        /// <param name="objectTypes">The names of the object types for which attribute names are being queried.</param>
        public GetAttributeNamesRequest(params string[] objectTypes)
        {
            // A null array or a null element called through params reaches this check; an empty
            // call such as new GetAttributeNamesRequest() fails because no type is given.
            if(!objectTypes.Any() || objectTypes.Any(string.IsNullOrWhiteSpace))
            {
                throw new ArgumentException("Object type names may not be empty.", nameof(objectTypes));
            }
            // The caller's array is kept by reference, not copied.
            this.ObjectTypes = objectTypes;
        }

        /// <summary>
        /// The optional object attributes owner.
        /// </summary>
        public string OwnerSpecifier
        { get; set; } = string.Empty;

        /// <summary>
        /// The names of the object types for which attribute names are being queried.
        /// </summary>
        public IEnumerable<string> ObjectTypes { get; }
    }
}
