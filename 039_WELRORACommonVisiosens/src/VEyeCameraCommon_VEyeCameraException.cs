/*
 * Defines camera exceptions on top of WELRORAApplicationException, all with category CameraError
 * and an ApplicationErrors value passed on as an int. Each subclass fixes its own error code. Two
 * also set severity VeryGood, and the checksum one builds its message from a serial number and
 * asks to be shown in a message box.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CommonVisiosens
{
    [Serializable]
    public class VEyeCameraException : WELRORAApplicationException
    {
        /// <summary>
        /// Mirrors the category that both public constructors pass to the base.
        /// </summary>
        private const ErrorCategory errorCategory = ErrorCategory.CameraError;

        public VEyeCameraException(string message, ApplicationErrors applicationError)
          : base(message, ErrorCategory.CameraError, (int)applicationError)
        {
        }

        public VEyeCameraException(string message, ApplicationErrors applicationError, System.Exception inner)
          : base(message, ErrorCategory.CameraError, (int)applicationError, inner)
        {
        }

        /// <summary>
        /// Serialization constructor that restores state through the base; the checksum and
        /// camera-type subclasses declare none of their own.
        /// </summary>
        protected VEyeCameraException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }

    [Serializable]
    public class CannotDetermineCameraTypeFromSerialNumberOrSoftwareVerson : VEyeCameraException
    {
        public CannotDetermineCameraTypeFromSerialNumberOrSoftwareVerson(string message, ApplicationErrors applicationError) : base(message, applicationError) { }
    }

    [Serializable]
    public class ChecksumCalculatedWithSimple32BitGetHashCode : VEyeCameraException
    {
        /// <summary>
        /// The serial number goes into the message text, and the error code is fixed.
        /// </summary>
        public ChecksumCalculatedWithSimple32BitGetHashCode(string serialNumber)
            : base($"Visiosens '{serialNumber}': Checksum probably calculated with algorithm incompatible with 64-bit mode. Please save the camera configuration", ApplicationErrors.ChecksumCalculatedBySimple32BitOnlyGetHashCode)
        {
            this.ShowInMessageBox = true;
        }
    }

    [Serializable]
    public class CannotEncodeCameraParametersException : VEyeCameraException
    {
        /// <summary>
        /// These constants repeat the values the constructors use literally.
        /// </summary>
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.VeryGood;
        private const ApplicationErrors defaultError = ApplicationErrors.CannotEncodeCameraParametersException;

        public CannotEncodeCameraParametersException(string message)
          : base(message, ApplicationErrors.CannotEncodeCameraParametersException)
        {
            this.ErrorSeverity = ErrorSeverity.VeryGood;
        }

        public CannotEncodeCameraParametersException(string message, System.Exception inner)
          : base(message, ApplicationErrors.CannotEncodeCameraParametersException, inner)
        {
            this.ErrorSeverity = ErrorSeverity.VeryGood;
        }

        /// <summary>
        /// Deserialised instances get no explicit severity here; only the two message constructors
        /// set it.
        /// </summary>
        protected CannotEncodeCameraParametersException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }

    [Serializable]
    public class ReadingFlashUnReliableException : VEyeCameraException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.VeryGood;
        private const ApplicationErrors defaultError = ApplicationErrors.ReadingFlashUnReliableException;

        public ReadingFlashUnReliableException(string message)
          : base(message, ApplicationErrors.ReadingFlashUnReliableException)
        {
            this.ErrorSeverity = ErrorSeverity.VeryGood;
        }

        public ReadingFlashUnReliableException(string message, System.Exception inner)
          : base(message, ApplicationErrors.ReadingFlashUnReliableException, inner)
        {
            this.ErrorSeverity = ErrorSeverity.VeryGood;
        }

        protected ReadingFlashUnReliableException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
