namespace WELRORA.Hermes
{
    using System;
    using WELRORA.UtilsManaged;

    /// <summary>Represents an Hermes exception error.</summary>
    [Serializable]
    public class HermesException :
        WELRORAApplicationException
    {
        /// <summary>Default error category.</summary>
        private const ErrorCategory errorCategory = ErrorCategory.KitAssemblyLine;

        /// <summary>Initializes a new instance of the <see cref="HermesException" /> class.</summary>
        /// <param name="message">A error message.</param>
        /// <param name="error">The <see cref="ApplicationErrors" /> error.</param>
        internal HermesException(string message, ApplicationErrors error)
            : base(message, errorCategory, (int)error)
        {
        }
    }
}
