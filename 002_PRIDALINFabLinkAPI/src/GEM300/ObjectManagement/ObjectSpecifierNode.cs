namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    using System;

    /// <summary>
    /// Represents a node in an object specifier.
    /// </summary>
    public class ObjectSpecifierNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectSpecifierNode"/> class.
        /// </summary>
        /// <param name="type">Name of the type of the object to scan the node at.</param>
        /// <param name="identifier">Identifier of the object to scan the node at.</param>
        public ObjectSpecifierNode(string type, string identifier)
        {
            // Both the type and the identifier must be non-blank, because a node names one
            // specific object.
            if (string.IsNullOrWhiteSpace(type))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(type));
            }

            if (string.IsNullOrWhiteSpace(identifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(identifier));
            }

            this.Type = type;
            this.Identifier = identifier;
        }

        /// <summary>
        /// Gets the object type name.
        /// </summary>
        /// <value>
        /// The object type name.
        /// </value>
        public string Type { get; }

        /// <summary>
        /// Gets the object identifier.
        /// </summary>
        /// <value>
        /// The object identifier.
        /// </value>
        public string Identifier { get; }
    }
}
