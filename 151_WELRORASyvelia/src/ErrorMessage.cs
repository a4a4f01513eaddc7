/*
 * Converts a library exception into the bridge-level ImageProcessingException family. It searches
 * the exception chain for two known conversion messages, and each match becomes a
 * TemporarilyImageProcessingException with its own error code. Anything else becomes a general
 * recognition-library error that keeps the original message, with the library exception as inner
 * exception.
 */
using System;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Syvelia
{
    static class ErrorMessage
    {
        public static WELRORA.BridgeInterfaces.ImageProcessingException GetBestPossibleException(global::Syvelia.SyveliaException ex)
        {
            Exception innerException = ex;
            if (Utils.ExceptionOrInnerExceptionContains(ref innerException, "Convertion from Image<Emgu.CV.Structure.Bgr, System.Byte> to Image<Emgu.CV.Structure.Gray, System.Byte> is not supported by OpenCV"))
            {
                return new TemporarilyImageProcessingException(
                    "Possibly temporarily conversion problem",
                    ImageProcessingErrors.OpenCvBgrToGrayConversionError,
                    ex);
            }

            // Reset because the previous call takes the exception by ref and may leave it pointing
            // at a nested one, which would skip the outer levels in this second search.
            innerException = ex;
            if (Utils.ExceptionOrInnerExceptionContains(ref innerException, "Unable to convert bitmap"))
            {
                return new TemporarilyImageProcessingException(
                    "Possibly temporarily conversion problem",
                    ImageProcessingErrors.UnableToConvertBitmap,
                    ex);
            }

            return new WELRORA.BridgeInterfaces.ImageProcessingException(
                ex.Message,
                ImageProcessingErrors.ErrorInFiducialRecognitionLibrary,
                ex);
        }
    }
}
