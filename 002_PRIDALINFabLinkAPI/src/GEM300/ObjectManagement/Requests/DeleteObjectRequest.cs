using System;

namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests
{
    /// <summary>
    /// Represents a request to delete an instance of an object.
    /// </summary>
    public sealed class DeleteObjectRequest
    {
        /// <summary>
        /// Constructs a DeleteObject request.
        /// </summary>
        /// <param name="objectType">Type of the object to delete.</param>
        /// <param name="objectIdentifier">Unique identifier of the object to delete.</param>
        public DeleteObjectRequest(string objectType, string objectIdentifier)
        {
            if (string.IsNullOrWhiteSpace(objectType))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(objectType));
            }

            // Whitespace-only identifiers are rejected just like null or empty ones.
            if (string.IsNullOrWhiteSpace(objectIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(objectIdentifier));
            }

            this.ObjectType = objectType;
            this.ObjectIdentifier = objectIdentifier;
        }

        /// <summary>
        /// Type of the object to delete.
        /// </summary>
        public string ObjectType { get; }

        /// <summary>
        /// Unique identifier of the object to delete.
        /// </summary>
        public string ObjectIdentifier { get; }     
    }
}
