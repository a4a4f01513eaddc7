/*
 * Exception for an object factory that cannot build its object, carrying a
 * UtilsManagedApplicationErrors code; every constructor only forwards to UtilsManagedException.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// An object factory that cannot build the requested object.
    /// </summary>
    [Serializable]
    public class ObjectFactoryException : UtilsManagedException
    {
        public ObjectFactoryException(string message, UtilsManagedApplicationErrors error)
            : base(message, error)
        {
        }

        public ObjectFactoryException(string message, UtilsManagedApplicationErrors error, Exception inner)
            : base(message, error, inner)
        {
        }

        /// <summary>
        /// Takes the inner exception before the error code but reaches the same base constructor as
        /// the one above.
        /// </summary>
        public ObjectFactoryException(string message, Exception inner, UtilsManagedApplicationErrors error)
            : base(message, error, inner)
        {
        }

        protected ObjectFactoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
