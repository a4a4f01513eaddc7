using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Represents a request to set attribute values of objects.
    /// </summary>
    public sealed class SetAttributesRequest 
    {
        /// <summary>
        /// Constructs a SetAttributes request.
        /// </summary>
        /// <param name="objectType">The name of the object type.</param>
        /// <param name="attributeValues">The names of the attributes and their values.</param>
        public SetAttributesRequest(string objectType, IReadOnlyDictionary<string, object> attributeValues)
        {
            // The object type is checked and stored before the dictionary is checked, but any
            // failure below still throws before the object is returned.
            if (string.IsNullOrWhiteSpace(objectType))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(objectType));
            }
            this.ObjectType = objectType;

            if(attributeValues==null)
            {
                throw new ArgumentNullException(nameof(attributeValues));
            }          
            // At least one attribute is required, unlike CreateObjectRequest, which allows only
            // the identifier.
            if (!attributeValues.Any())
            {
                throw new ArgumentException("No attributes provided", nameof(attributeValues));
            }
            if(attributeValues.Any(pair => string.IsNullOrWhiteSpace(pair.Key)))
            {
                throw new ArgumentException("An attribute name must not be null, empty or whitespace", nameof(attributeValues));
            }

            // Every invalid key is collected so one exception lists them all, for example
            // "Attributes with invalid value types: A, B".
            var badAttributes = attributeValues.Where(pair => !pair.Value.IsValidAttributeValue()).Select(pair => pair.Key).ToList();
            if (badAttributes.Any())
            {
                throw new ArgumentException($"Attributes with invalid value types: {string.Join(", ", badAttributes)}", nameof(attributeValues));
            }
            
            // The caller's dictionary is stored without a copy, so later changes to it are visible
            // here.
            this.AttributeValues = attributeValues;
        }
       
        /// <summary>
        /// The optional object attributes owner.
        /// </summary>
        public string OwnerSpecifier
        { get; set; } = string.Empty;

        /// <summary>
        /// Optionally modifies only attributes of these objects identified by these identifiers.
        /// Modifies all objects of the specified type if no identifiers are provided.
        /// </summary>
        public IList<string> ObjectIdentifiers { get; } = new List<string>();


        /// <summary>
        /// The name of the object type.
        /// </summary>
        public string ObjectType { get; }
          
        /// <summary>
        /// The names of the attributes and their values.
        /// </summary>
        public IReadOnlyDictionary<string, object> AttributeValues { get; }
    }
}
