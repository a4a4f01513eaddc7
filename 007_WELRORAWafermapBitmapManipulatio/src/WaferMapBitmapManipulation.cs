/*
 * Converts points given relative to a die into pixel positions on a bitmap and draws markers
 * there. Each relative point is rotated by the optional matrix and subtracted from the die's
 * absolute position, which gives wafer coordinates. Those coordinates are then measured from a
 * midpoint, divided by the pixel size and placed around the bitmap centre. Defect marking gets
 * both the die position and the midpoint (the die centre) from the wafer map. Position and corner
 * marking take them from the caller. ImageUtils does the drawing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows;

using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

using Point = System.Windows.Point;

namespace WELRORA.WafermapBitmapManipulation
{
	public class WaferMapBitmapManipulation
	{
		readonly IWaferMapFormat waferMap;

		/// <summary>
		/// May be null; the static conversion then subtracts relative points without rotating them.
		/// </summary>
		readonly Matrix2D rotationMatrix;
		/// <summary>
		/// Passed unchanged, with referencePoint1 and the reverse flags, to the wafer map to find a
		/// die's absolute position from its index.
		/// </summary>
		readonly System.Drawing.Point indexReferencePoint1;
		readonly Point referencePoint1;
		/// <summary>
		/// If either reverse flag is set, corner marking throws NotImplementedException.
		/// </summary>
		readonly bool reverseX;
		readonly bool reverseY;

		public WaferMapBitmapManipulation(IWaferMapFormat waferMap, Matrix2D rotationMatrix, System.Drawing.Point indexReferencePoint1, Point referencePoint1, bool reverseX, bool reverseY)
		{
			this.waferMap = waferMap;
			this.rotationMatrix = rotationMatrix;
			this.indexReferencePoint1 = indexReferencePoint1;
			this.referencePoint1 = referencePoint1;
			this.reverseX = reverseX;
			this.reverseY = reverseY;
		}

        /// <summary>
        /// Puts a mark on the position of each point
        /// </summary>
        /// <param name="points">Search region points</param>
        public void MarkPositionsOnBitmap(Image bitmap, IEnumerable<Point> points, Point midPoint, double pixelWidth, double pixelHeight, Brush brush, ImageUtils.Marker marker)
        {
            // Every point is converted against the same bitmap size and midpoint, so all markers
            // share one centre and scale.
            var convertedPoints = new List<System.Drawing.Point>();
			foreach (var p in points)
				convertedPoints.Add(ConvertSystemPointToBitmapPoint(p, midPoint, new System.Drawing.Size(bitmap.Width, bitmap.Height), pixelWidth, pixelHeight));

			ImageUtils.MarkPointsOnBitmap(bitmap, convertedPoints, brush, marker);
		}

		public void MarkDefectsOnBitmap(Image bitmap, IDie die, double pixelWidth, double pixelHeight)
		{
			var relativeDefects = die.GetRelativeLocationsAllDefects();
			// A null list ends the call after a trace message. An empty list is still passed on.
			if (relativeDefects == null)
			{
				Trace.WriteLine("No defects");
				return;
			}

			// The midpoint comes from the die itself, so the die centre lands on the bitmap
			// centre.
			var convertedPoints = ConvertToBitmapPoints(die.Index, relativeDefects, new System.Drawing.Size(bitmap.Width, bitmap.Height), pixelWidth, pixelHeight);

			ImageUtils.MarkPointsOnBitmap(bitmap, convertedPoints, System.Drawing.Brushes.Orange);
		}

		public void MarkCornerPoints(Image bitmap, Point positionDie, Point midPoint, double pixelWidth, double pixelHeight)
		{

			// Indexes 0 to 3 are top-left, bottom-left, bottom-right and top-right. Each corner
			// gets a different marker shape, so the die's orientation can be read from the image.
			var cornerPoints = GetCornerPointsSelectedDie(positionDie);
			var cornerMarkBrush = System.Drawing.Brushes.Red;

			MarkPositionsOnBitmap(bitmap, new List<Point> { cornerPoints[0]}, midPoint, pixelWidth, pixelHeight, cornerMarkBrush, ImageUtils.Marker.Circle);
			MarkPositionsOnBitmap(bitmap, new List<Point> { cornerPoints[1]}, midPoint, pixelWidth, pixelHeight, cornerMarkBrush, ImageUtils.Marker.SquareLarge);
			MarkPositionsOnBitmap(bitmap, new List<Point> { cornerPoints[2]}, midPoint, pixelWidth, pixelHeight, cornerMarkBrush, ImageUtils.Marker.TriangleDown);
			MarkPositionsOnBitmap(bitmap, new List<Point> { cornerPoints[3]}, midPoint, pixelWidth, pixelHeight, cornerMarkBrush, ImageUtils.Marker.TriangleUp);
		}

		private List<Point> GetCornerPointsSelectedDie(Point positionDie)
		{
			if (reverseX || reverseY) throw new System.NotImplementedException("Not yet implemented for ReverseX || ReverseY");

			var diePitch = this.waferMap.DiePitch;

            // Corners are offsets in the die's own frame spanning one die pitch. The conversion
            // below rotates them and subtracts them from the die position.
            var topLeft = new Point { X = 0, Y = 0 };

            var bottomLeft = new Point {X = 0 , Y = diePitch.Y};

            var bottomRight = new Point { X = diePitch.X, Y = diePitch.Y };

            var topRight = new Point { X = diePitch.X, Y = 0 };

            return new List<Point>
            {
                ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, topLeft),
                ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, bottomLeft),
                ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, bottomRight),
                ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, topRight)
            };
		}

		public Point ConvertRelativePointToAbsolutePoint(Point positionDie, Point relativePoint)
		{
			return WaferMapBitmapManipulation.ConvertRelativePointToAbsolutePoint(rotationMatrix, positionDie, relativePoint);
		}

		private List<System.Drawing.Point> ConvertToBitmapPoints(System.Drawing.Point diePosition, IEnumerable<Point> relativePoints, System.Drawing.Size bitmapSize, double pixelWidth, double pixelHeight)
		{
			// The out value from the wafer map is discarded; only the absolute die position is
			// used.
			var positionDie = this.waferMap.GetAbsolutePositionOfDie(diePosition, indexReferencePoint1, referencePoint1, rotationMatrix, reverseX, reverseY, out _);

			var absolutePoints = new List<Point>();

			foreach (var p in relativePoints)
				absolutePoints.Add(this.ConvertRelativePointToAbsolutePoint(positionDie, p));
	
			var dieSize = this.waferMap.DiePitch;
			// Half the pitch on each axis gives the die centre. It is converted the same way as
			// the defects, so it matches their frame.
			var midPoint = this.ConvertRelativePointToAbsolutePoint(positionDie, new Point(dieSize.X / 2, dieSize.Y / 2));

			var convertedPoints = new List<System.Drawing.Point>();
			foreach (var p in absolutePoints)
				convertedPoints.Add(WaferMapBitmapManipulation.ConvertSystemPointToBitmapPoint(p, midPoint, bitmapSize, pixelWidth, pixelHeight));

			return convertedPoints;
		}

		#region Conversion functions
        /// <summary>
        /// Takes a relative point and returns the absolute point of the relative point, without reference points
        /// Measured in meters
        /// </summary>
        /// <param name="positionDie">Die position from the mapped points</param>
        /// <param name="relativePosition">Relative point in respect to position of die</param>
        public static Point ConvertRelativePointToAbsolutePoint(Matrix2D rotationMatrix, Point positionDie, Point relativePosition)
		{
			// With no matrix, the relative point is subtracted as is: die (10, 20) and relative
			// (2, 3) give (8, 17). With a matrix, the rotated offset is subtracted instead.
			if (rotationMatrix != null)
			{
				var rotated = rotationMatrix.Apply(relativePosition);

				return new Point
				{
					X = positionDie.X - rotated.X,
					Y = positionDie.Y - rotated.Y,
				};

			}

			return new Point
			{
				X = positionDie.X - relativePosition.X,
				Y = positionDie.Y - relativePosition.Y,
			};
		}

		static System.Drawing.Point ConvertSystemPointToBitmapPoint(Point absolutePoint, Point midPoint, System.Drawing.Size bitmapSize, double pixelWidth, double pixelHeight)
		{
			var relative = new Point
			{
				X = absolutePoint.X - midPoint.X,
				Y = absolutePoint.Y - midPoint.Y,
			};

			// Math.Round rounds halves to the nearest even number by default, so an offset of 2.5
			// pixels becomes 2.
			var pixel = new System.Drawing.Point
			{
				X = (int)Math.Round(relative.X / pixelWidth),
				Y = (int)Math.Round(relative.Y / pixelHeight)
			};

			// X is subtracted from the centre but Y is added, so bitmap x runs opposite to wafer x
			// while y keeps its direction. Integer division sets the centre. Example: a 100x80
			// bitmap with offset (3, -2) and 1-unit pixels gives pixel (3, -2) and bitmap point
			// (47, 38).
			return new System.Drawing.Point
			{
				X = bitmapSize.Width / 2 - pixel.X,
				Y = bitmapSize.Height / 2 + pixel.Y,
			};
		}
        #endregion Conversion functions

		#region Debugging
		/// <summary>
		/// Prints a list of absolute points on the wafer,
		/// in the format "#: (X, Y)"
		/// </summary>
		/// <param name="points">A list of points to be printed</param>
		/// <param name="scaleFactor">Usually used for printting relative points, so that it is easier to debug</param>
		static string PointsToString(IEnumerable<Point> points, double scaleFactor = 1)
		{
			var i = 0;
			var result = new StringBuilder();
			foreach (var p in points)
				result.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: ({1:F1}, {2:F1})", i++, scaleFactor * p.X, scaleFactor * p.Y));

			return result.ToString();
		}

		static string PointsToString(IEnumerable<System.Drawing.Point> points)
		{
			var i = 0;
			var result = new StringBuilder();
			foreach (var p in points)
				result.AppendLine(string.Format("{0}: ({1})", i++, p));

			return result.ToString();
		}
        #endregion Debugging
    }
}
