using System.Globalization;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// Teaching location good to correct rough alignment in XY
	/// </summary>
	public class AlignmentPoint
	{
		/// <summary>
		/// The alignment point id and color
		/// </summary>
		public int MarkId;

		/// <summary>
		/// Not sure what these are. Related to XREL X
		/// </summary>
		public double X, Y;

		/// <summary>
		/// Exact floating point comparison, so values that differ only by rounding count as
		/// different points.
		/// </summary>
		public bool Equals(AlignmentPoint other)
		{
			if (MarkId != other.MarkId)				return false;
			if (X != other.X)						return false;
			if (Y != other.Y)						return false;

			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is AlignmentPoint))	return false;

			return Equals((AlignmentPoint) other);
		}

		/// <summary>
		/// Hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// XOR of the three field hashes; swapping equal X and Y values gives the same hash.
			return MarkId.GetHashCode()
				^ X.GetHashCode()
				^ Y.GetHashCode();
		}

		/// <summary>
		/// Return truncated string representation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// X and Y are stored scaled down by a million and printed scaled back up, so 0.0000125
			// prints as 12.5 for X and 12.50 for Y.
			return string.Format(CultureInfo.InvariantCulture, "{0} {1:F1} {2:F2}"
				, MarkId
				, 1000000*X, 1000000*Y
				);
		}
	}
}
