// The members of the program's IFiducialRecognitionApi (031) that the older Halcon plug-in lacked:
// a bitmap is found by saving it as an image file and running the program set through SetFiducial.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WELRORA.Halcon.PatternRecognition
{
    public partial class FiducialRecognitionWithHalcon
    {
        private byte[] _fiducialRecognitionParameters;

        /// <summary>True when the last search found the fiducial.</summary>
        public bool FiducialRecognized { get; private set; }

        /// <summary>The image-processing program set through SetFiducial (the fiducial's parameters).</summary>
        public byte[] GetFiducialRecognitionParameters()
        {
            return _fiducialRecognitionParameters;
        }

        /// <summary>Keeps the fiducial image; the search itself runs the image-processing program.</summary>
        public void SetFiducial(Bitmap bmFiducial)
        {
            if (bmFiducial == null) { FiducialByteArray = null; return; }
            using (var stream = new MemoryStream())
            {
                bmFiducial.Save(stream, ImageFormat.Png);
                FiducialByteArray = stream.ToArray();
            }
        }

        /// <summary>
        /// Runs the program set through SetFiducial on the bitmap. The location is relative to the image
        /// centre in pixels (as GetFiducialFromCenter gives it, without a camera's flip correction).
        /// </summary>
        public bool GetFiducial(Bitmap bitmap, out double fiducialLocationXInPixels, out double fiducialLocationYInPixels,
            out double fiducialAngle, out double recognitionCertainty, out string reasonOfFailure)
        {
            fiducialLocationXInPixels = 0;
            fiducialLocationYInPixels = 0;
            fiducialAngle = 0;
            recognitionCertainty = 0;
            reasonOfFailure = null;
            FiducialRecognized = false;
            if (bitmap == null || _fiducialRecognitionParameters == null || _service == null)
            {
                reasonOfFailure = bitmap == null ? "No image" : "No image-processing program set for the fiducial";
                return false;
            }
            string imagePath = Path.Combine(Path.GetTempPath(), "WELRORA.Halcon.Fiducial.png");
            try
            {
                bitmap.Save(imagePath, ImageFormat.Png);
                HalconPath = Path.GetDirectoryName(imagePath);
                _service.SetAnalysis(this);
                if (!PerformAnalysis(_fiducialRecognitionParameters, imagePath))
                {
                    reasonOfFailure = "The image-processing program produced no result";
                    return false;
                }
                _service.GetResults(out double xPixel, out double yPixel, out double angle);
                if (double.IsNaN(xPixel) || double.IsNaN(yPixel))
                {
                    reasonOfFailure = "Fiducial not found";
                    return false;
                }
                fiducialLocationXInPixels = xPixel;
                fiducialLocationYInPixels = yPixel;
                fiducialAngle = angle;
                recognitionCertainty = FiducialScore;
                FiducialRecognized = true;
                return true;
            }
            catch (Exception exception)
            {
                reasonOfFailure = exception.Message;
                return false;
            }
        }
    }
}
