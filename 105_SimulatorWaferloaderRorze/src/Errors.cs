/*
 * Defines an error record (timestamp, exception, severity, combined error number and text) and a
 * serializable exception type that the simulator UI throws for operator-facing failures, such as a
 * missing recipe or a refused connection.
 */
using System;
using WELRORA.UtilsManaged;

namespace SimulatorWaferloaderRorze
{
    public class BaseError
    {
        public DateTimeOffset TimeStamp { get; set; }

        public Exception Ex { get; set; }

        public ErrorSeverity ErrorSeverity { get; set; }

        public string CombinedErrorNumber { get; set; }

        public string ErrorString { get; set; }
    }

    [Serializable()]
    public class RorzeSimulatorException : ApplicationException
    {
        public RorzeSimulatorException() { }
        public RorzeSimulatorException(string message) : base(message) { }
        public RorzeSimulatorException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Pairs with the Serializable attribute so the runtime's formatter-based serialization can
        /// rebuild instances.
        /// </summary>
        protected RorzeSimulatorException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
