/*
 * Maps wafer coordinates onto pixels of an image and draws markers there, either for the defect
 * locations of one die or for the four corners of a die. A point given relative to a die is first
 * rotated by the stored matrix and subtracted from the die's absolute position. It is then offset
 * from a midpoint, divided by the pixel width and height, rounded and placed around the bitmap
 * centre with X mirrored. For defects, the die's absolute position comes from the wafer map using
 * the stored reference index, reference point and reverse flags, and the die centre serves as the
 * midpoint. The drawing itself is done by ImageUtils.MarkPointsOnBitmap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public class WaferMapBitmapManipulation
    {
        /* The processing in this class is based on the wafer rotation angle. This is NOT the intended rotation but relative to 0 */
        private IWaferMapFormat waferMap;
        /// <summary>
        /// May be null; the static conversion then subtracts relative points without rotating them.
        /// </summary>
        private Matrix2D rotationMatrix;
        /// <summary>
        /// Index of the reference die; together with referencePoint1, the matrix and the reverse
        /// flags, it lets the wafer map turn a die index into an absolute position.
        /// </summary>
        private System.Drawing.Point indexReferencePoint1;
        private System.Windows.Point referencePoint1;
        private bool reverseX;
        private bool reverseY;
        /// <summary>
        /// Stores the arguments as given without checks, so a null rotation matrix is accepted
        /// here.
        /// </summary>
        public WaferMapBitmapManipulation(IWaferMapFormat waferMap, Matrix2D rotationMatrix, System.Drawing.Point indexReferencePoint1, System.Windows.Point referencePoint1, bool reverseX, bool reverseY)
        {
            this.waferMap = waferMap;
            this.rotationMatrix = rotationMatrix;
            this.indexReferencePoint1 = indexReferencePoint1;
            this.referencePoint1 = referencePoint1;
            this.reverseX = reverseX;
            this.reverseY = reverseY;
        }


        /// <summary>
        /// Converts every point with the same midpoint and the bitmap's current size, then draws
        /// them in one call with the given brush and marker; an empty sequence still reaches the
        /// drawing call with an empty list.
        /// </summary>
        public void MarkPositionsOnBitmap(Image bitmap, IEnumerable<System.Windows.Point> points, System.Windows.Point midPoint, double pixelWidth, double pixelHeight, Brush brush, ImageUtils.Marker marker)
        {
            List<System.Drawing.Point> bitmapPoints = new List<System.Drawing.Point>();
            foreach (System.Windows.Point pos in points)
            {
                bitmapPoints.Add(ConvertSystemPointToBitmapPoint(pos, midPoint, new Size(bitmap.Width, bitmap.Height), pixelWidth, pixelHeight));
            }
            ImageUtils.MarkPointsOnBitmap(bitmap, bitmapPoints, brush, marker, 50);
        }


        /// <summary>
        /// No midpoint is taken here because ConvertToBitmapPoints uses the die centre as the
        /// midpoint, so the bitmap is treated as centred on that die.
        /// </summary>
        public void MarkDefectsOnBitmap(Image bitmap, IDie die, double pixelWidth, double pixelHeight)
        {
            List<System.Windows.Point> defectLocations = die.GetRelativeLocationsAllDefects();
            // Only a null list stops here; an empty list goes on and produces an empty set of
            // bitmap points.
            if (defectLocations == null)
            {
                Trace.WriteLine("No defects");
                return;
            }
            List<System.Drawing.Point> bitmapPoints = ConvertToBitmapPoints(die.Index, defectLocations, new Size(bitmap.Width, bitmap.Height), pixelWidth, pixelHeight);
            ImageUtils.MarkPointsOnBitmap(bitmap, bitmapPoints, System.Drawing.Brushes.Orange, ImageUtils.Marker.CrossRound, 50);
        }


        /// <summary>
        /// Used to recognize wafer orientation. Marks the corner points of the specified die on the bitmap.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="positionDie"></param>
        /// <param name="midPoint"></param>
        /// <param name="pixelWidth"></param>
        /// <param name="pixelHeight"></param>
        public void MarkCornerPoints(Image bitmap, System.Windows.Point positionDie, System.Windows.Point midPoint, double pixelWidth, double pixelHeight)
        {
            Brush brush = System.Drawing.Brushes.Red;
            // The indices below rely on the corner order built in GetCornerPointsSelectedDie:
            // Square marks the die origin, Cross (0, pitch Y), Plus (pitch X, pitch Y) and Circle
            // (pitch X, 0), so the rotation can be read from where each marker lands.
            List<System.Windows.Point> cornerPoints = GetCornerPointsSelectedDie(positionDie);
            MarkPositionsOnBitmap(bitmap, new List<System.Windows.Point> { cornerPoints[0] }, midPoint, pixelWidth, pixelHeight, brush, ImageUtils.Marker.Square);
            MarkPositionsOnBitmap(bitmap, new List<System.Windows.Point> { cornerPoints[1] }, midPoint, pixelWidth, pixelHeight, brush, ImageUtils.Marker.Cross);
            MarkPositionsOnBitmap(bitmap, new List<System.Windows.Point> { cornerPoints[2] }, midPoint, pixelWidth, pixelHeight, brush, ImageUtils.Marker.Plus);
            MarkPositionsOnBitmap(bitmap, new List<System.Windows.Point> { cornerPoints[3] }, midPoint, pixelWidth, pixelHeight, brush, ImageUtils.Marker.Circle);
        }



        /// <summary>
        /// Builds the die's corners as offsets from zero to one pitch in each axis and converts
        /// each through the stored rotation, so the corners follow the die's rotated orientation.
        /// </summary>
        private List<System.Windows.Point> GetCornerPointsSelectedDie(System.Windows.Point positionDie)
        {
            if (reverseX || reverseY)
            {
                throw new System.NotImplementedException("Not yet implemented for ReverseX || ReverseY");
            }
            System.Windows.Point diePitch = waferMap.DiePitch;
            System.Windows.Point p0 = new System.Windows.Point { X = 0, Y = 0 };
            System.Windows.Point p1 = new System.Windows.Point { X = 0 , Y = diePitch.Y };
            System.Windows.Point p2 = new System.Windows.Point { X = diePitch.X, Y = diePitch.Y };
            System.Windows.Point p3 = new System.Windows.Point { X = diePitch.X, Y = 0 };
            // Order matters: MarkCornerPoints picks a different marker for each index.
            List<System.Windows.Point> cornerPoints = new List<System.Windows.Point> { ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, p0), ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, p1), ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, p2), ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, p3) };
            return cornerPoints;

        }

        public System.Windows.Point ConvertRelativePointToAbsolutePoint(System.Windows.Point positionDie, System.Windows.Point relativePoint)
        {
            return ConvertRelativePointToAbsolutePoint(this.rotationMatrix, positionDie, relativePoint);
        }

        /// <summary>
        /// Relative points are converted with the die's absolute position from the wafer map; the
        /// out transform value is not used afterwards.
        /// </summary>
        private List<System.Drawing.Point> ConvertToBitmapPoints(System.Drawing.Point diePosition, IEnumerable<System.Windows.Point> relativePoints, Size bitmapSize, double pixelWidth, double pixelHeight)
        {
            System.Windows.Point transform;
            System.Windows.Point positionDie = this.waferMap.GetAbsolutePositionOfDie(diePosition, this.indexReferencePoint1, this.referencePoint1, this.rotationMatrix, this.reverseX, this.reverseY, out transform);
            List<System.Windows.Point> defectPoints = new List<System.Windows.Point>();
            foreach (System.Windows.Point relativePoint in relativePoints)
            {
                defectPoints.Add(ConvertRelativePointToAbsolutePoint(positionDie, relativePoint));
            }
            System.Windows.Point pitch = waferMap.DiePitch;
            // Half a pitch in each axis is the die centre; converting it the same way as the
            // defects puts it in the same rotated frame, so it can serve as the bitmap midpoint.
            System.Windows.Point diePos = ConvertRelativePointToAbsolutePoint(positionDie, new System.Windows.Point() { X = pitch.X / 2, Y = pitch.Y / 2 });

            List<System.Drawing.Point> bitmapPoints = new List<System.Drawing.Point>();
            foreach (System.Windows.Point defectPoint in defectPoints)
            {
                bitmapPoints.Add(ConvertSystemPointToBitmapPoint(defectPoint, diePos, bitmapSize, pixelWidth, pixelHeight));
            }
            return bitmapPoints;
        }

        /// <summary>
        /// The rotated relative point is subtracted from the die position rather than added; for
        /// example, with a null matrix, positionDie (10, 20) and relativePosition (1, 2) give (9,
        /// 18).
        /// </summary>
        public static System.Windows.Point ConvertRelativePointToAbsolutePoint(Matrix2D rotationMatrix, System.Windows.Point positionDie, System.Windows.Point relativePosition)
        {
            if (rotationMatrix != null)
            {
                System.Windows.Point positionRelativePointRotated = rotationMatrix.Apply(relativePosition);
                return new System.Windows.Point { X = positionDie.X - positionRelativePointRotated.X, Y = positionDie.Y - positionRelativePointRotated.Y };
            }
            else
            {
                return new System.Windows.Point { X = positionDie.X - relativePosition.X, Y = positionDie.Y - relativePosition.Y };
            }
        }

        /// <summary>
        /// Converts a absolute point on the wafer to a point on a bitmap
        /// </summary>
        /// <param name="absolutePoint"></param>
        /// <param name="midPoint"></param>
        /// <param name="bitmapSize"></param>
        /// <param name="pixelWidth">in mm</param>
        /// <param name="pixelHeight"></param>
        /// <returns></returns>
        private static System.Drawing.Point ConvertSystemPointToBitmapPoint(System.Windows.Point absolutePoint, System.Windows.Point midPoint, System.Drawing.Size bitmapSize, double pixelWidth, double pixelHeight)
        {
            // Example: bitmap 100x80, midPoint (5, 5), absolutePoint (5.3, 4.8), pixel size 0.1
            // gives delta (0.3, -0.2), index (3, -2) after rounding, and bitmap position (50 - 3,
            // 40 - 2) = (47, 38).
            System.Windows.Point deltaPosition = new System.Windows.Point { X = absolutePoint.X - midPoint.X, Y = absolutePoint.Y - midPoint.Y };
            System.Drawing.Point pointIndex = new System.Drawing.Point { X = (int)Math.Round(deltaPosition.X / pixelWidth), Y = (int)Math.Round(deltaPosition.Y / pixelHeight) };
            // X is subtracted and Y added, so wafer X runs right to left on the image; Width / 2
            // is integer division, so an odd width centres on the lower pixel.
            System.Drawing.Point bitmapPosition = new System.Drawing.Point { X = bitmapSize.Width / 2 - pointIndex.X, Y = bitmapSize.Height / 2 + pointIndex.Y };
            return bitmapPosition;
        }


        private static string PointsToString(IEnumerable<System.Windows.Point> points, double scaleFactor = 1)
        {
            int numbering = 0;
            StringBuilder sb = new StringBuilder();
            foreach (System.Windows.Point point in points)
            {
                sb.AppendLine(String.Format("{0}: ({1:F1}, {2:F1})", numbering++, scaleFactor * point.X, scaleFactor * point.Y));
            }
            return sb.ToString();
        }

        private static string PointsToString(IEnumerable<System.Drawing.Point> points)
        {
            int numbering = 0;
            StringBuilder sb = new StringBuilder();
            foreach (System.Drawing.Point point in points)
            {
                sb.AppendLine(String.Format("{0}: ({1})", numbering++, point));
            }
            return sb.ToString();
        }
    }
}
