namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents the attribute values of an object.
    /// </summary>
    public class ObjectAttributeValues
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectAttributeValues"/> class.
        /// </summary>
        /// <param name="objectIdentifier">The object identifier.</param>
        /// <param name="attributeValues">The attribute values.</param>
        public ObjectAttributeValues(string objectIdentifier, IReadOnlyDictionary<string, object> attributeValues)
        {
            if (string.IsNullOrWhiteSpace(objectIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(objectIdentifier));
            }

            this.ObjectIdentifier = objectIdentifier;
            // The dictionary is kept by reference and is not copied. An empty dictionary is
            // accepted.
            this.AttributeValues = attributeValues ?? throw new ArgumentNullException(nameof(attributeValues));
        }

        /// <summary>
        /// Gets the object identifier.
        /// </summary>
        /// <value>
        /// The object identifier.
        /// </value>
        public string ObjectIdentifier { get; }

        /// <summary>
        /// Gets the attribute values.
        /// </summary>
        /// <value>
        /// The attribute values.
        /// </value>
        public IReadOnlyDictionary<string, object> AttributeValues { get; }
    }
}
