using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Represents a request for the attribute values of objects.
    /// </summary>
    public sealed class GetAttributesRequest
    {
        /// <summary>
        /// Constructs a GetAttributes request.
        /// </summary>
        /// <param name="objectType">The name of the object type.</param>
        public GetAttributesRequest(string objectType)
        {
            // The owner and filter lists start empty and are filled after construction.
            if (string.IsNullOrWhiteSpace(objectType))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(objectType));
            }
            // ObjectIdentifiers and AttributeFilters are not checked here for being used together.
            this.ObjectType = objectType;
           
        }
        /// <summary>
        /// The optional object attributes owner.
        /// </summary>
        public string OwnerSpecifier
        { get;set; } = string.Empty;

        /// <summary>
        /// Optionally restricts the queried attributes to those associated with objects identified by this list.
        /// May not be used together with <see cref="AttributeFilters"/>. 
        /// The object type and attribute request is used without any filters if neither list is provided.
        /// </summary>
        public IList<string> ObjectIdentifiers { get; } = new List<string>();

        /// <summary>
        /// Optionally restricts the queried attributes to those associated with objects identified by this list of filters.
        /// May not be used together with <see cref="ObjectIdentifiers"/>. 
        /// The object type and attribute request is used without any filters if neither list is provided.
        /// </summary>
        public IList<AttributeFilter> AttributeFilters { get; } = new List<AttributeFilter>();

        /// <summary>
        /// Optionally limits the returned attributes to this list.
        /// If not provided, all attributes are included in the response. 
        /// This allows reducing the response payload size by including only the attributes of interest in the request.
        ///</summary>
        public IList<string> AttributeNames { get; } = new List<string>();

        /// <summary>
        /// The name of the object type.
        /// </summary>
        public string ObjectType { get; }
    }
}
