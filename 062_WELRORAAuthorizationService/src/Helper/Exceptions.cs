/*
 * Four exception types that AuthorizationService.Intercept throws, one for each reason it refuses
 * a call: a failed signature check, a target with no ServiceId property, a serial number mismatch,
 * or a service ID not enabled. Each forwards the usual three Exception constructors to its base
 * and adds no state.
 */
using System;

namespace WELRORA.AuthorizationService.Helper
{
    public class InvalidSignatureException : Exception
    {
        public InvalidSignatureException()
        {
        }

        public InvalidSignatureException(string message) : base(message)
        {
        }

        public InvalidSignatureException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class ServiceIdPropertyNotFoundException : Exception
    {
        public ServiceIdPropertyNotFoundException()
        {
        }

        public ServiceIdPropertyNotFoundException(string message) : base(message)
        {
        }

        public ServiceIdPropertyNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Intercept raises this only when the decoded configuration carries a different DSP serial
    /// number than the one passed to Initialize.
    /// </summary>
    public class InvalidConfigurationFileException : Exception
    {
        public InvalidConfigurationFileException()
        {
        }

        public InvalidConfigurationFileException(string message) : base(message)
        {
        }

        public InvalidConfigurationFileException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class UnauthorizedServiceCallException : Exception
    {
        public UnauthorizedServiceCallException()
        {
        }

        public UnauthorizedServiceCallException(string message) : base(message)
        {
        }

        public UnauthorizedServiceCallException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
