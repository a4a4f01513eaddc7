/*
 * Checks fiducial recognition against an image file. Test loads the file and crops
 * RectangleContainingFiducial out of it as the template. It registers that template with a
 * FiducialRecognitionApiImplWithSyvelia and then searches the whole, uncropped image for it.
 * FileName and RectangleContainingFiducial must both be set before Test is called.
 */
using System.Diagnostics;
using System.Globalization;
using System.Drawing;
using System.Text;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.Syvelia
{
    public class BitmapWithFiducial
    {
        public string FileName;
        public System.Drawing.Rectangle RectangleContainingFiducial;

        public void Test(FiducialRecognitionApiImplWithSyvelia fiducialRecognitionApiImplWithSyvelia)
        {
            Trace.WriteLine(
                string.Format("{0}: Testing with: '{1}'",
                    Utils45.GetNameOfCallingFunction(),
                    ToString()));

            using (Bitmap bitmap = new Bitmap(FileName))
            {
                // The crop keeps the source pixel format, and the image searched afterwards
                // contains this exact patch.
                Bitmap clone = bitmap.Clone(RectangleContainingFiducial, bitmap.PixelFormat);
                clone.Save(@"c:\tmp\fiducial.png");
                int numLevels = 5;
                double rotDomainMin = -2;
                double rotDomainMax = 2;
                double rotDomainStep = 0.1;
                // Passes the same five search values that SetFactoryDefaults assigns, but through
                // the internal overload, so the recognizer's own parameter properties are not
                // touched.
                fiducialRecognitionApiImplWithSyvelia.SetFiducial(clone, rotDomainMin, rotDomainMax, rotDomainStep, numLevels);
                PointF loc;
                double fiducialAngle;
                double fiducialCertainty;
                double fiducialCertainty2;
                if (fiducialRecognitionApiImplWithSyvelia.GetFiducial(bitmap, out loc, out fiducialAngle, out fiducialCertainty, out fiducialCertainty2))
                {
                    // Centre of the crop rectangle; for example (215, 232, 144, 119) gives (287,
                    // 291.5). Only this expected value is traced, next to nothing else from the
                    // result.
                    PointF expectedLocation = new PointF
                    {
                        X = (float)(RectangleContainingFiducial.X + RectangleContainingFiducial.Width / 2.0),
                        Y = (float)(RectangleContainingFiducial.Y + RectangleContainingFiducial.Height / 2.0),
                    };
                    Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture,
                            "Expected location = {0}",
                            expectedLocation));
                }
            }
        }

        /// <summary>
        /// Joins the file name and the rectangle with a comma; Test uses it in its opening trace
        /// line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FileName);
            sb.Append(",");
            sb.Append(RectangleContainingFiducial.ToString());
            return sb.ToString();
        }
    }
}
