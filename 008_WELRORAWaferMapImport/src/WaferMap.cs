/*
 * Renders a wafer map into a bitmap and turns die indices into stage positions. Subclasses supply
 * the dies, their brushes, the sample size and the pixel placement of each index. CreateWaferImage
 * combines these into one image and, as side effects, records the die pixel size and die list. The
 * position methods forward to WaferMapCalculations, passing this map as the vector provider along
 * with its own DiePitch. An override of GetVector therefore changes every computed position and
 * rotation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferMapImport
{
	public abstract class WaferMap : SimpleINotifyPropertyChangedImplementation, IWaferMapVectorProvider
	{
		public System.Windows.Point DiePitch { get; set; }

		public int NCols { get; set; }

		public int NRows { get; set; }

		/// <summary>
		/// Width of the die in pixels in the bitmap of the wafer map
		/// </summary>
		public double DieWidthPixels { get; set; }

		/// <summary>
		/// Height of the die in pixels in the bitmap of the wafer map
		/// </summary>
		public double DieHeightPixels { get; set; }

		public List<BaseDie> WaferDies { get; set; }

		public abstract Point GetLocationReferenceDie();

		protected abstract System.Windows.Point GetSampleLocationInPixels(int bitMapXSize, int bitMapYSize, double waferWidth, double waferHeight, Point index);

		protected abstract void DrawOutline(int bitMapXSize, int bitMapYSize, Graphics graphics, Pen pen);

		protected abstract PointF GetSampleCenterLocation(int bitMapXSize, int bitMapYSize, double waferWidth, double waferHeight);

		/// <summary>
		/// With a single reference point, the result is the reference position plus the GetVector
		/// offset, with no rotation correction.
		/// </summary>
		public System.Windows.Point GetAbsolutePositionOfDie(Point die, Point indexReferencePoint1, System.Windows.Point referencePoint1, bool reverseX, bool reverseY)
		{
			return WaferMapCalculations.GetAbsolutePositionOfDie(this, this.DiePitch, die, indexReferencePoint1, referencePoint1, reverseX, reverseY);
		}

		/// <summary>
		/// Returns the offset from the reference die to the die as index difference times pitch. X
		/// is negated unless reverseX is set; Y is negated only when reverseY is set. Example: die
		/// (5,3), reference (2,1), pitch (0.01, 0.02) and no reversal give index difference (3,2)
		/// and offset (-0.03, 0.04). referencePoint1 does not enter the result.
		/// </summary>
		public virtual System.Windows.Point GetVector(System.Windows.Point diePitch, Point die, Point indexReferencePoint1, System.Windows.Point referencePoint1, bool reverseX, bool reverseY)
		{
			int sign_x = reverseX ? 1 : -1;
			int sign_y = reverseY ? -1 : 1;
			Point dir = new Point(die.X - indexReferencePoint1.X, die.Y - indexReferencePoint1.Y);
			System.Windows.Point v_from_refpoint1 = new System.Windows.Point(sign_x * dir.X * diePitch.X, sign_y * dir.Y * diePitch.Y);
			return v_from_refpoint1;
		}

		/// <summary>
		/// Throws WaferMapException when both references share an index or a position, or when the
		/// angle calculation fails.
		/// </summary>
		public Matrix2D GetRotationMatrix(Point indexReferencePoint1, System.Windows.Point referencePoint1,
			Point indexReferencePoint2, System.Windows.Point referencePoint2, out double rotationAngleWafer, bool reverseX, bool reverseY)
		{
			return WaferMapCalculations.GetRotationMatrix(this, diePitch: this.DiePitch, indexReferencePoint1, referencePoint1, indexReferencePoint2,
				referencePoint2, out rotationAngleWafer, reverseX, reverseY);
		}

		public System.Windows.Point GetAbsolutePositionOfDie(
			Point die, Point indexReferencePoint1, System.Windows.Point referencePoint1,
			Point indexReferencePoint2, System.Windows.Point referencePoint2, bool reverseX, bool reverseY)
		{
			return WaferMapCalculations.GetAbsolutePositionOfDie(this, this.DiePitch, die, indexReferencePoint1, referencePoint1, indexReferencePoint2, referencePoint2, reverseX, reverseY);
		}

		/// <summary>
		/// Uses a rotation matrix computed beforehand, for example by GetRotationMatrix. The out
		/// value is the uncorrected position and the return value is the rotated one.
		/// </summary>
		public System.Windows.Point GetAbsolutePositionOfDie(Point die, Point indexReferencePoint1, System.Windows.Point referencePoint1, Matrix2D rotationMatrix, bool reverseX, bool reverseY,
			out System.Windows.Point absolutePosition1RefPoint)
		{
			return WaferMapCalculations.GetAbsolutePositionOfDie(this, this.DiePitch, die, indexReferencePoint1, referencePoint1, rotationMatrix, reverseX, reverseY, out absolutePosition1RefPoint);
		}

		/// <summary>
		/// The caller owns the returned bitmap. Layers are drawn in this order, so later ones cover
		/// earlier ones: dies, border, grid, center crosshair, then the reference die in blue over
		/// whatever brush its die had.
		/// </summary>
		public virtual Bitmap CreateWaferImage(int bitMapXSize, int bitMapYSize)
		{
			Utils45.LogFunctionCall(this);
			Bitmap bitmap = new Bitmap(bitMapXSize, bitMapYSize);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.SmoothingMode = SmoothingMode.HighQuality;
				graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
				graphics.Clear(Color.Black);

				double waferWidth;
				double waferHeight;
				GetSampleSize(out waferWidth, out waferHeight);

				// Die size in pixels scales pitch by bitmap pixels per wafer unit. For example,
				// pitch 0.01 on a wafer 0.2 wide drawn in 1000 pixels gives 50 pixels.
				float swaferWidth = (float)MeterToPixel(this.DiePitch.X, waferWidth, bitMapXSize);
				float swaferHeight = (float)MeterToPixel(this.DiePitch.Y, waferHeight, bitMapYSize);

				DieHeightPixels = swaferHeight;
				DieWidthPixels = swaferWidth;

				List<BaseDie> sampleDies = GetSampleDies();
				// A null die list keeps the previous WaferDies and draws no dies, but the border,
				// grid and markers are still drawn.
				if (sampleDies != null)
				{
					this.WaferDies = sampleDies;
					foreach (BaseDie waferDie in sampleDies)
					{
						System.Windows.Point sampleLocation = GetSampleLocationInPixels(bitMapXSize, bitMapYSize, waferWidth, waferHeight, waferDie.Index);

						Brush brush = this.GetBrush(waferDie);
						graphics.FillRectangle(brush, (float)sampleLocation.X, (float)sampleLocation.Y, swaferWidth, swaferHeight);
					}
				}

				Brush gridColor = Brushes.Gray;
				using (Pen gridPen = new Pen(gridColor, 3))
				{
					ImageUtils.DrawBorder(graphics, bitMapXSize, bitMapYSize, gridPen);
				}
				using (Pen pen = new Pen(gridColor, 3))
				{
					ImageUtils.DrawGrid(graphics, NCols, NRows, swaferWidth, swaferHeight, bitMapXSize, bitMapYSize, pen);
				}

				PointF sampleCenterLocation = GetSampleCenterLocation(bitMapXSize, bitMapYSize, waferWidth, waferHeight);
				using (Pen pen = new Pen(Brushes.Green, 6))// sample center
				{
					// Crosshair arms scale with the bitmap, at one hundredth of its width and
					// height.
					ImageUtils.DrawCrosshair(graphics, pen, sampleCenterLocation, bitMapXSize / 100f, bitMapYSize / 100f);
				}

				// The reference die
				{
					Point dieIndexReference = this.GetLocationReferenceDie();
					System.Windows.Point sampleLocation = GetSampleLocationInPixels(bitMapXSize, bitMapYSize, waferWidth, waferHeight, dieIndexReference);
					Brush brush = Brushes.Blue;
					graphics.FillRectangle(brush, (float)sampleLocation.X, (float)sampleLocation.Y, swaferWidth, swaferHeight);
				}
			}
			return bitmap;
		}

		protected abstract Brush GetBrush(BaseDie die);

		protected abstract List<BaseDie> GetSampleDies();

		/// <summary>
		/// Converts a length to pixels by proportion. An imageSize of zero yields an infinite or
		/// NaN double rather than an exception.
		/// </summary>
		protected static double MeterToPixel(double m, double imageSize, int imageSizeInPixels)
		{
			return m * imageSizeInPixels / imageSize;
		}

		public abstract void GetSampleSize(out double waferWidth, out double waferHeight);

		/// <summary>
		/// Only DiePitch feeds the hash, so maps with equal pitch hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = DiePitch.GetHashCode();
			return hashCode;
		}
	}
}
