namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    using System;

    /// <summary>
    /// Represents an attribute name-value pair.
    /// </summary>
    public class AttributeValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeValue"/> class.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="value">The attribute value.</param>
        public AttributeValue(string name, object value)
        {
            // The value may be any non-null object. Its type is not checked against
            // IsValidAttributeValue here.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            }

            this.Name = name;
            this.Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Gets the name of the attribute.
        /// </summary>
        /// <value>
        /// The name of the attribute.
        /// </value>
        public string Name { get; }

        /// <summary>
        /// Gets the attribute value.
        /// </summary>
        /// <value>
        /// The attribute value.
        /// </value>
        public object Value { get; }
    }
}
