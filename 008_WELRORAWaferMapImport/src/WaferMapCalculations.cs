/*
 * Computes stage positions of dies from their grid indices and one or two measured reference
 * points. A vector provider converts an index difference into an offset. That offset is added to
 * reference point 1 directly, or first rotated by a matrix derived from a second reference point
 * to compensate for wafer rotation. GetRotationMatrix validates the two references and turns
 * calculation failures into WaferMapException with an explanatory message.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferMapImport
{
	/// <summary>
	/// Implementations return the offset from reference point 1 to a die in stage units; every
	/// method here adds it to referencePoint1.
	/// </summary>
	public interface IWaferMapVectorProvider
	{
		Point GetVector(Point diePitch, System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, Point referencePoint1, bool reverseX, bool reverseY);
	}

	public static class WaferMapCalculations
	{
		/// <summary>
		/// Returns the position without rotation correction: referencePoint1 plus the provider's
		/// offset.
		/// </summary>
		public static Point GetAbsolutePositionOfDie(IWaferMapVectorProvider waferMapVectorProvider, Point diePitch, System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, Point referencePoint1, bool reverseX, bool reverseY)
		{
			Trace.WriteLine(string.Format("{0}(die = {1}, indexReferencePoint1 = {2}, referencePoint1 = {3}, reverseX = {4})",
				Utils45.GetNameOfCallingFunction(),
				die,
				indexReferencePoint1,
				referencePoint1,
				reverseX));
			Point v_from_refpoint1 = waferMapVectorProvider.GetVector(diePitch, die, indexReferencePoint1, referencePoint1, reverseX, reverseY);
			Point absolutePosition = new Point
			{
				X = referencePoint1.X + v_from_refpoint1.X,
				Y = referencePoint1.Y + v_from_refpoint1.Y
			};
			return absolutePosition;
		} 

		/// <summary>
		/// Compares the offset predicted from the index difference between the two references with
		/// the offset actually measured between them. The angle between these two vectors is the
		/// wafer rotation.
		/// </summary>
		public static Matrix2D GetRotationMatrix(IWaferMapVectorProvider waferMapVectorProvider, 
			Point diePitch, System.Drawing.Point indexReferencePoint1, Point referencePoint1,
			System.Drawing.Point indexReferencePoint2, Point referencePoint2, out double rotationAngleWafer, bool reverseX, bool reverseY)
		{
			Trace.WriteLine(string.Format("{0}(indexReferencePoint1 = {1}, referencePoint1 = {2}, indexReferencePoint2 = {3}, referencePoint2 = {4})",
				Utils45.GetNameOfCallingFunction(),
				indexReferencePoint1,
				referencePoint1,
				indexReferencePoint2,
				referencePoint2
				));
			// The index check comes first, so equal indices report SameIndex even when the
			// positions also match.
			if (indexReferencePoint1.X == indexReferencePoint2.X && indexReferencePoint1.Y == indexReferencePoint2.Y)
			{
				throw new WaferMapException("Cannot compensate for alignment errors when both reference points have the same index. select another die as reference point", ApplicationErrorsWaferMap.SameIndex);
			}
			// Positions closer than 0.001 on both axes count as identical, since a zero-length
			// measured vector has no direction.
			if (Math.Abs(referencePoint1.X - referencePoint2.X) < 0.001 &&
				(Math.Abs(referencePoint1.Y - referencePoint2.Y) < 0.001)) 
			{
				throw new WaferMapException("Cannot compensate for alignment errors when both reference points are on the same position. Move the stage to the 2nd reference point", ApplicationErrorsWaferMap.SameRefPoints);
			}

			// For the predicted offset, reference die 2 is treated as the target die relative to
			// reference die 1.
			Point v_from_refpoint1 = waferMapVectorProvider.GetVector(diePitch, indexReferencePoint2, indexReferencePoint1, referencePoint1, reverseX, reverseY);
		
			var v_from_refpoint2 = new Point
			{
				X = referencePoint2.X - referencePoint1.X,
				Y = referencePoint2.Y - referencePoint1.Y
			};

			try
			{
				// Both vectors must lie on one circle, meaning they have about equal length. For
				// example, (-0.03, 0.04) and (0.04, 0.03) both have length 0.05.
				rotationAngleWafer = SimpleVectorMathematics.CalculateAngleBetween2PointsOnACircle(v_from_refpoint1, v_from_refpoint2);
				Matrix2D rotationMatrix = Matrix2D.GetRotationMatrix(rotationAngleWafer);
				return rotationMatrix;
			}
			catch (MatrixCalculationException e)
			{
				var message = new StringBuilder();
				message.Append("Are the stages really at the die you now marked as a 2nd reference die? ");
				message.Append("And are they at the same position within the die as when you marked the first reference die? ");
				message.AppendFormat(
					"To be able to calculate the rotation angle, the calculated vector from ref1 to ref2 ({0}, based on the die's index {1}) and the vector ({2} which derived from the stage position {3}) should be 2 points on the same circle. Reference point 1 is at {4}",
					v_from_refpoint1,
					indexReferencePoint2,
					v_from_refpoint2,
					referencePoint2,
					referencePoint1
					);
				// DifferenceInRadius is multiplied by one million and shown in micrometres, so
				// 0.000002 shows as 2.0.
				message.AppendFormat("Just asking since the difference in radius is {0:F1} [µm], so it looks like they are NOT on the same circle.", e.DifferenceInRadius * 1000 * 1000);
				throw new WaferMapException(message.ToString(), ApplicationErrorsWaferMap.MatrixCalculationException, e);
			}
		}

		public static Point GetAbsolutePositionOfDie(IWaferMapVectorProvider waferMapVectorProvider, 
			Point diePitch, 
			System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, Point referencePoint1, 
			System.Drawing.Point indexReferencePoint2, Point referencePoint2, bool reverseX, bool reverseY)
		{
			Trace.WriteLine(string.Format("{0}(die = {1}, indexReferencePoint1 = {2}, referencePoint1 = {3}, indexReferencePoint2 = {4}, referencePoint2 = {5}, reverseX = {6})",
				Utils45.GetNameOfCallingFunction(),
				die,
				indexReferencePoint1,
				referencePoint1,
				indexReferencePoint2,
				referencePoint2,
				reverseX));
			Point v_from_refpoint1 = waferMapVectorProvider.GetVector(diePitch, die, indexReferencePoint1, referencePoint1, reverseX, reverseY);
			var absolutePosition1RefPoint = new Point
			{
				X = referencePoint1.X + v_from_refpoint1.X,
				Y = referencePoint1.Y + v_from_refpoint1.Y
			};

			// An X or Y of exactly zero in referencePoint2 means no second reference, and the
			// unrotated position is returned.
			if (referencePoint2.X == 0 || referencePoint2.Y == 0) 
			{
				return absolutePosition1RefPoint;
			}

			double rotationAngleWafer;
			// This call may throw for equal or mismatched references; it does not fall back to the
			// unrotated position.
			Matrix2D rotationMatrix = GetRotationMatrix(waferMapVectorProvider, diePitch, indexReferencePoint1, referencePoint1, indexReferencePoint2, referencePoint2, out rotationAngleWafer, reverseX, reverseY);

			if (rotationMatrix == null)
			{
				return absolutePosition1RefPoint;
			}

			// The offset is rotated rather than the absolute position, so the rotation pivots on
			// reference point 1.
			Point rotatedVector = rotationMatrix.Apply(v_from_refpoint1);

			Point absolutePositionOfDie = new Point
			{
				X = referencePoint1.X + rotatedVector.X,
				Y = referencePoint1.Y + rotatedVector.Y
			};
			return absolutePositionOfDie;
		}

		/// <summary>
		/// Takes an already computed matrix, so the checks and angle calculation of
		/// GetRotationMatrix are not repeated per die. The out value holds the unrotated position
		/// for comparison.
		/// </summary>
		public static Point GetAbsolutePositionOfDie(IWaferMapVectorProvider waferMapVectorProvider, Point diePitch,
			System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, Point referencePoint1,
			Matrix2D rotationMatrix, bool reverseX, bool reverseY, out Point absolutePosition1RefPoint)
		{
			var vectorFromReferencePoint1 = waferMapVectorProvider.GetVector(diePitch, die, indexReferencePoint1, referencePoint1, reverseX, reverseY);
				
			absolutePosition1RefPoint = new Point
			{
				X = referencePoint1.X + vectorFromReferencePoint1.X,
				Y = referencePoint1.Y + vectorFromReferencePoint1.Y
			};

			return ApplyRotation(vectorFromReferencePoint1, referencePoint1, rotationMatrix);
		}

		private static Point ApplyRotation(Point vectorFromReferencePoint1, Point referencePoint1, Matrix2D rotationMatrix)
		{
			// A null matrix means no rotation: the result is plain referencePoint1 plus the
			// offset.
			if (rotationMatrix == null)
			{
				return new Point
				{
					X = referencePoint1.X + vectorFromReferencePoint1.X,
					Y = referencePoint1.Y + vectorFromReferencePoint1.Y
				};
			}

			Point rotatedVector = rotationMatrix.Apply(vectorFromReferencePoint1);

			Point absolutePositionOfDie = new Point
			{
				X = referencePoint1.X + rotatedVector.X,
				Y = referencePoint1.Y + rotatedVector.Y
			};
			return absolutePositionOfDie;
		}
	}
}
