namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    using System;

    /// <summary>
    /// Represents an attribute filter expression used in object queries.
    /// </summary>
    /// <remarks>
    /// See GEM300 - E39.4.3.14 for details.
    /// </remarks>
    public class AttributeFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeFilter"/> class.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="value">Value for evaluating attribute relation.</param>
        /// <param name="valueRelationship">Specifies how the result of filtering operation is expressed.</param>
        public AttributeFilter(string name, string value, ValueRelationship valueRelationship)
        {
            // The value is stored in an object property but must be a non-null string. It is not
            // checked for blank, so an empty value is allowed.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            }

            this.Name = name;
            // Present and absent relationships still need a non-null value, so pass an empty
            // string for them.
            this.Value = value ?? throw new ArgumentNullException(nameof(value));
            this.ValueRelationship = valueRelationship;
        }

        /// <summary>
        /// Gets the name of the attribute.
        /// </summary>
        /// <value>
        /// The name of the attribute.
        /// </value>
        public string Name { get; }

        /// <summary>
        /// Gets the attribute value to use for filtering.
        /// </summary>
        /// <value>
        /// The attribute value.
        /// </value>
        public object Value { get; }

        /// <summary>
        /// Gets the value relationship. The value relationship determines how the attribute <see cref="Value"/> is expressed.
        /// </summary>
        /// <value>
        /// The value relationship.
        /// </value>
        public ValueRelationship ValueRelationship { get; }
    }
}
