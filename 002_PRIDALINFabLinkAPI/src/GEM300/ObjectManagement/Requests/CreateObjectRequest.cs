using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Represents a request to create an instance of an object.
    /// </summary>
    public sealed class CreateObjectRequest
    {
        /// <summary>
        /// Constructs a CreateObject request.
        /// </summary>
        /// <param name="objectType">Identifies the type of object to create</param>
        /// <param name="attributeValues">The attribute names and their values required to create the object. </param>
        public CreateObjectRequest(string objectType, IReadOnlyDictionary<string, object> attributeValues)            
           : this(objectType, attributeValues[AttributeNames.ObjectIdentifier].ToString() ?? string.Empty, attributeValues)
        {           
            // The chained constructor runs first, so this check and the identifier check below
            // repeat what it has already done.
            if(string.IsNullOrWhiteSpace(objectType))
            {
                throw new ArgumentException("The object type must not be null, empty or whitespace.", nameof(objectType));
            }

            // A missing identifier key makes the chained constructor's indexer throw
            // KeyNotFoundException before this check is reached.
            if (!attributeValues.ContainsKey(AttributeNames.ObjectIdentifier) ||
                string.IsNullOrWhiteSpace(attributeValues[AttributeNames.ObjectIdentifier].ToString()))
            {
                throw new ArgumentException(
                    $"The object identifier may not be null, empty or whitespace. It must be specified by attribute {AttributeNames.ObjectIdentifier}.",
                    nameof(attributeValues));

            }

            ObjectType = objectType;
            // When the identifier value's ToString returns null, the chained constructor is passed
            // an empty string and takes the identifier from the attributes again.
            ObjectIdentifier = attributeValues[AttributeNames.ObjectIdentifier].ToString();

            // The ObjectIdentifier is a part of the AttributeValues but not sent in the request as an attribute.

            var attValues = attributeValues
               .Where(attributeValue => attributeValue.Key != AttributeNames.ObjectIdentifier)
               .ToDictionary(attributeValue => attributeValue.Key, attributeValue => attributeValue.Value);

            // The identifier attribute is left out of the copy, so AttributeValues never holds it
            // even though the caller's dictionary does.
            AttributeValues = attValues;

            // Validate attributes
            if (attributeValues.Any(pair => string.IsNullOrWhiteSpace(pair.Key)))
            {
                throw new ArgumentException("An attribute name must not be null, empty or whitespace.", nameof(attributeValues));
            }

            // Only the filtered copy is checked, so the identifier's value type is never tested as
            // an attribute value.
            var badAttributes = AttributeValues.Where(pair => !pair.Value.IsValidAttributeValue()).Select(pair => pair.Key).ToList();
            if (badAttributes.Any())
            {
                throw new ArgumentException($"Attributes with invalid value types: {string.Join(", ", badAttributes)}",
                    nameof(attributeValues));
            }
        }

        /// <summary>
        /// The optional object attributes owner.
        /// </summary>
        public string OwnerSpecifier
        { get; set; } = string.Empty;

        /// <summary>
        /// Use to specify the object identifier.
        /// </summary>
        /// <param name="objectType">Identifies the type of object to create</param>
        /// <param name="objectIdentifier">The object identifier. If empty, it is taken from the attribute values.</param>
        /// <param name="attributeValues">The attribute names and their values required to create the object.</param>
        public CreateObjectRequest(string objectType, string objectIdentifier, IReadOnlyDictionary<string, object> attributeValues)
        {
            if (string.IsNullOrWhiteSpace(objectType))
            {
                throw new ArgumentException("The object type must not be null, empty or whitespace.", nameof(objectType));
            }

            // Checked before the identifier fallback below, which indexes into this dictionary.
            if(attributeValues is null)
            {
                throw new ArgumentNullException(nameof(attributeValues));
            }

            // An explicit identifier wins, and the attribute is then ignored even if it holds a
            // different value.
            if (string.IsNullOrWhiteSpace(objectIdentifier))
            {
                if (!attributeValues.ContainsKey(AttributeNames.ObjectIdentifier) ||
                string.IsNullOrWhiteSpace(attributeValues[AttributeNames.ObjectIdentifier].ToString()))
                {
                    throw new ArgumentException(
                        $"The object identifier may not be null, empty or whitespace. It must be specified either by {nameof(objectIdentifier)} or by attribute {AttributeNames.ObjectIdentifier}.",
                        nameof(objectIdentifier));

                }
            }

            ObjectType = objectType;
            ObjectIdentifier = string.IsNullOrWhiteSpace(objectIdentifier) ? 
                attributeValues[AttributeNames.ObjectIdentifier].ToString() : objectIdentifier;

            
            // A copy is taken so removing the identifier never changes the caller's dictionary.
            var attValues = attributeValues.ToDictionary(pair => pair.Key, pair => pair.Value);

            if(attValues.ContainsKey(AttributeNames.ObjectIdentifier))
            {
                // Remove the object identifier because it has been specified formally
                attValues.Remove(AttributeNames.ObjectIdentifier);
            }

            // Assigned before validation, so a failed check throws after the copy is made; the
            // instance is never returned in that case.
            AttributeValues = attValues;
            
            // Validate attributes
            if (attributeValues.Any(pair => string.IsNullOrWhiteSpace(pair.Key)))
            {
                throw new ArgumentException("An attribute name must not be null, empty or whitespace.", nameof(attributeValues));
            }

            // Runs on the copy without the identifier, so only attributes that will be sent are
            // checked.
            var badAttributes = AttributeValues.Where(pair => !pair.Value.IsValidAttributeValue()).Select(pair => pair.Key).ToList();
            if (badAttributes.Any())
            {
                throw new ArgumentException($"Attributes with invalid value types: {string.Join(", ", badAttributes)}",
                    nameof(attributeValues));
            }
        }

        /// <summary>
        /// The object type.
        /// </summary>
        public string ObjectType
        { get; private set; }

        /// <summary>
        /// The object identifier.
        /// </summary>
        public string ObjectIdentifier
        { get; private set; }

        /// <summary>
        /// Attribute values.
        /// </summary>
        public IReadOnlyDictionary<string, object> AttributeValues
        { get; private set; }
    }
}
