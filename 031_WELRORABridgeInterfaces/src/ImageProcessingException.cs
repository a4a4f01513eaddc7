/*
 * Defines image-processing error codes and an exception that carries one of them as an integer
 * code under the image-processing category, with severity defaulting to Error.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.BridgeInterfaces
{
    [ErrorCategory(ErrorCategory.ImageProcessing)]
    public enum ImageProcessingErrors
    {
        /// <summary>
        /// Values count up from Unspecified at zero, so FiducialTooSmall is 1 and AccuracyError is
        /// 7; inserting a member shifts every later code.
        /// </summary>
        Unspecified = 0x00,
        FiducialTooSmall,
        OpenCvError,
        ErrorInFiducialRecognitionLibrary,
        OtherError,
        OpenCvBgrToGrayConversionError,
        UnableToConvertBitmap,
        AccuracyError
    }

    [Serializable]
    public class ImageProcessingException : WELRORAApplicationException
    {
        const ErrorCategory errorCategory = ErrorCategory.ImageProcessing;
        const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Error;

        /// <summary>
        /// Unlike the two constructors below, this one leaves ErrorSeverity unset.
        /// </summary>
        public ImageProcessingException()
        {
        }
        public ImageProcessingException(String message, ImageProcessingErrors applicationError) : 
            base(message, errorCategory, (int)applicationError)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        public ImageProcessingException(String message, ImageProcessingErrors applicationError, Exception inner) :
            base(message, errorCategory, (int)applicationError, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }

        protected ImageProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }       
    }
}
