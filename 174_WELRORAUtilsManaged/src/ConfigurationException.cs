using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// A configuration or settings file that cannot be used as it is.
    /// </summary>
    [Serializable]
    public class ConfigurationException : UtilsManagedException
    {
        public ConfigurationException(string message, UtilsManagedApplicationErrors error)
            : base(message, error)
        {
        }

        public ConfigurationException(string message, UtilsManagedApplicationErrors error, Exception inner)
            : base(message, error, inner)
        {
        }

        protected ConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
