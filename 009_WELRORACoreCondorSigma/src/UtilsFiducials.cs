/*
 * Draws fiducial marks onto a GDI+ Graphics. An accepted mark is a green rectangle with a
 * crosshair whose opacity follows the recognition certainty; a rejected one is a thin red
 * crosshair. Both centre a rectangle of the given size on the pixel location and pass the angle on
 * to ImageUtils.
 */
using System.Drawing;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    public class UtilsFiducials
    {
        public static void DrawFiducialMark(Graphics graphics, Size sizeActiveFiducial,
            double recognitionCertainty, double fiducialAngle, double fiducialLocationXInPixels, double fiducialLocationYInPixels)
        {
            // A certainty of zero or less draws nothing. Alpha is round(255 × certainty), so 0.5
            // gives 128; above about 1.002 the alpha exceeds 255, which Color.FromArgb rejects
            // with an exception.
            if (recognitionCertainty > 0.0)
            {
                using (var fiducialPen = new Pen(Color.FromArgb(
                    (int)System.Math.Round(255 * recognitionCertainty), Color.Green), 2.0f))
                {
                    // Width / 2 is integer division: a width of 41 gives 20, so a location of
                    // 100.5 yields 80.5, which rounds away from zero to 81.
                    var rectOfActiveFiducial = new Rectangle
                    {
                        X = (int)System.Math.Round(fiducialLocationXInPixels - sizeActiveFiducial.Width / 2,
                            System.MidpointRounding.AwayFromZero),
                        Y = (int)System.Math.Round(fiducialLocationYInPixels - sizeActiveFiducial.Height / 2,
                            System.MidpointRounding.AwayFromZero),
                        Width = sizeActiveFiducial.Width,
                        Height = sizeActiveFiducial.Height
                    };
                    UtilsManaged.ImageUtils.DrawRectangleWithCrosshair(graphics, fiducialPen, rectOfActiveFiducial, (float)fiducialAngle);
                }
            }
        }

        public static void DrawRejectedFiducialMark(Graphics graphics, Size sizeActiveFiducial,
            double fiducialAngle, double fiducialLocationXInPixels, double fiducialLocationYInPixels)
        {
            using (var fiducialPen = new Pen(Color.Red, 1.0f))
            {
                // Uses default rounding to even, so the same 80.5 becomes 80 here rather than 81.
                var rectOfActiveFiducial = new Rectangle
                {
                    X = (int)System.Math.Round(
                        fiducialLocationXInPixels - sizeActiveFiducial.Width / 2),
                    Y = (int)System.Math.Round(
                        fiducialLocationYInPixels - sizeActiveFiducial.Height / 2),
                    Width = sizeActiveFiducial.Width,
                    Height = sizeActiveFiducial.Height
                };
                UtilsManaged.ImageUtils.DrawCrosshair(graphics, fiducialPen, rectOfActiveFiducial, (float)fiducialAngle);
            }
        }
    }
}
