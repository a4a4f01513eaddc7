/*
 * Exception for reporting that a device lost power or its USB cable was removed. Every constructor
 * except the serialization one sets the severity to ErrorSevere, and the error code defaults to
 * powerLoss unless the caller passes one.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// This exception should be thrown when a device loses power or its USB cable is removed.
    /// </summary>
    

    [Serializable]
    public class PowerLostException : GenericTesterException
    {
        /// <summary>
        /// Defaults shared by the constructors below.
        /// </summary>
        const TesterApplicationErrors defaultError    = TesterApplicationErrors.powerLoss;
        const ErrorSeverity           defaultSeverity = ErrorSeverity.ErrorSevere;

        /// <summary>
        /// base() receives no error code, so both the severity and the number are set here, with
        /// the enum cast to int.
        /// </summary>
        public PowerLostException() : base()
        {
            this.ErrorSeverity = defaultSeverity;
            this.ErrorNumber   = (int) defaultError;
        }
        
        /// <summary>
        /// The default error goes to the base constructor, so only the severity is set here.
        /// </summary>
        public PowerLostException(string message)
            : base(message, defaultError) 
        {
            this.ErrorSeverity = defaultSeverity;
        }
        /// <summary>
        /// The caller chooses the error code, but the severity is still set to severe.
        /// </summary>
        public PowerLostException(string message, TesterApplicationErrors applicationError)
            : base(message, applicationError)
        {
            this.ErrorSeverity = defaultSeverity;
        }
        public PowerLostException(string message, Exception inner)
            : base(message, defaultError, inner) 
        { 
            this.ErrorSeverity = defaultSeverity;
        }

        /// <summary>
        /// Sets no severity itself and leaves all restored fields to the base constructor.
        /// </summary>
        protected PowerLostException(
            SerializationInfo info, 
            StreamingContext context) : base(info, context) { }
    }

}
