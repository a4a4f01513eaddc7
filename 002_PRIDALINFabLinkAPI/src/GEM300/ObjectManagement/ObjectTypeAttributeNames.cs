namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a GEM300 object type containing attribute names.
    /// </summary>
    public class ObjectTypeAttributeNames
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectTypeAttributeNames"/> class.
        /// </summary>
        /// <param name="objectTypeName">Name of the object type.</param>
        /// <param name="attributeNames">The attribute names.</param>
        public ObjectTypeAttributeNames(string objectTypeName, IEnumerable<string> attributeNames)
        {
            if (string.IsNullOrWhiteSpace(objectTypeName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(objectTypeName));
            }

            this.ObjectTypeName = objectTypeName;
            // The sequence is kept as given, without a copy. An empty list is accepted.
            this.AttributeNameList = attributeNames ?? throw new ArgumentNullException(nameof(attributeNames));
        }

        /// <summary>
        /// Gets the name of the object type.
        /// </summary>
        /// <value>
        /// The name of the object type.
        /// </value>
        public string ObjectTypeName { get; }

        /// <summary>
        /// Gets the attribute name list.
        /// </summary>
        /// <value>
        /// The attribute name list.
        /// </value>
        public IEnumerable<string> AttributeNameList { get; }
    }
}
