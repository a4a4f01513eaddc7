using System;

namespace WELRORA.SigmaInterfaces {
    /// <summary>
    /// Exception indicating that <see cref="IDigitalIOProvider"/> has returned a null for <see cref="IDigitalOutput"/> whose desscription does not match the description passed by the caller.
    /// </summary>
    public class OutputPortNotFoundException : IOProviderException {
        /// <summary>
        /// Passes the message through unchanged; the error code comes from IOProviderException.
        /// </summary>
        public OutputPortNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// Exception indicating that <see cref="IDigitalIOProvider"/> has returned a null for <see cref="IDigitalInput"/> whose desscription does not match the description passed by the caller.
    /// </summary>
    public class InputPortNotFoundException : IOProviderException {
        public InputPortNotFoundException(string message) : base(message) { }
    }

}
