/*
 * Declares the data passed with camera image events and the exceptions raised when no camera is
 * assigned. NewBitmapEventArgs pairs a captured bitmap with its timestamp.
 * NewFiducialAnalyzedEventArgs adds the result of locating a fiducial in that image. Both
 * exception types report the same NoCameraAssignedException error code at recoverable severity.
 */
using System;
using System.Drawing;
using System.Security.Permissions;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    public class NewBitmapEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly fields fix the image and time at construction; the Bitmap object itself is the
        /// one the event raiser passed in.
        /// </summary>
        public readonly Bitmap Bitmap;
        public readonly DateTime TimeStamp;
        public NewBitmapEventArgs(Bitmap bitmap, DateTime timeStamp)
        {
            Bitmap = bitmap;
            TimeStamp = timeStamp;
        }
    }

    public class NewFiducialAnalyzedEventArgs : NewBitmapEventArgs
    {
        /// <summary>
        /// Location is in image pixels and the angle in degrees; nothing here fixes the units of
        /// Width, Height or RecognitionCertainty.
        /// </summary>
        public double FiducialLocationXInPixels;
        public double FiducialLocationYInPixels;
        public double FiducialAngle; // In degrees!
        public double Width;
        public double Height;
        public double RecognitionCertainty;

        public NewFiducialAnalyzedEventArgs(Bitmap bitmap, DateTime timeStamp, double fiducialLocationXInPixels, double fiducialLocationYInPixels, double fiducialAngle, double width, double height, double recognitionCertainty) : base(bitmap, timeStamp)
        {
            FiducialLocationXInPixels = fiducialLocationXInPixels;
            FiducialLocationYInPixels = fiducialLocationYInPixels;
            FiducialAngle = fiducialAngle;
            Width = width;
            Height = height;
            RecognitionCertainty = recognitionCertainty;
        }
    }

    [Serializable]
    public class NoCameraAssignedException : SigmaInterfaceException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Recoverable;
        private const SigmaInterfaceApplicationErrors defaultApplicationError = SigmaInterfaceApplicationErrors.NoCameraAssignedException;

        /// <summary>
        /// Passes the message and error code to SigmaInterfaceException, then sets severity to
        /// Recoverable.
        /// </summary>
        public NoCameraAssignedException(string message) : base(message, SigmaInterfaceApplicationErrors.NoCameraAssignedException)
        {
            ErrorSeverity = ErrorSeverity.Recoverable;
        }
        public NoCameraAssignedException(string message, Exception inner) : base(message, SigmaInterfaceApplicationErrors.NoCameraAssignedException, inner)
        {
            ErrorSeverity = ErrorSeverity.Recoverable;
        }
    }

    [Serializable]
    public class NoCamerasAssignedException : SigmaInterfaceException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Recoverable;
        private const SigmaInterfaceApplicationErrors defaultApplicationError = SigmaInterfaceApplicationErrors.NoCameraAssignedException;

        /// <summary>
        /// Uses the same error code as NoCameraAssignedException, so the code alone does not tell
        /// the two apart; only a message constructor exists.
        /// </summary>
        public NoCamerasAssignedException(string message)
            : base(message, SigmaInterfaceApplicationErrors.NoCameraAssignedException)
        {
            ErrorSeverity = ErrorSeverity.Recoverable;
        }
    }

    /// <summary>
    /// Holds one correction value as a public field.
    /// </summary>
    public class ConcentricityCorrectionParameters
    {
        public double Parameter1;
    }
}
