using System;

namespace WELRORA.SigmaInterfaces {
    /// <summary>
    /// An IO Connection rule could not be applied.
    /// </summary>
    [Serializable]
    public class IOConnectionRuleException : SigmaInterfaceException {
        /// <summary>
        /// Create a new instance of <see cref="IOConnectionRuleException"/>.
        /// </summary>
        /// <param name="message">Message associated with the exception.</param>
        public IOConnectionRuleException(string message) :
            base(message, SigmaInterfaceApplicationErrors.ConnectionRuleException) { }
    }

    /// <summary>
    /// An IO command could not be executed.
    /// </summary>
    [Serializable]
    public class IOProviderException : SigmaInterfaceException {
        /// <summary>
        /// Create a new instance of <see cref="IOProviderException"/>.
        /// </summary>
        /// <param name="message">Message associated with the exception.</param>
        public IOProviderException(string message) :
            base(message, SigmaInterfaceApplicationErrors.IOProviderException) { }
    }
}
