using System.Collections.Generic;
using WELRORA.UtilsManaged;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// Transfoms to correct rough alignment in XY
	/// </summary>
	/// <remarks>
	///	dX = a11*X + a12*Y + XO + XD;
	/// dY = a21*X + a22*Y + YO + YD;
	/// </remarks>
	public class AlignmentImageTransforms
	{
		/// <summary>
		/// Not sure what these are.
		/// </summary>
		public double a11, a12, a21, a22;

		/// <summary>
		/// Compared element by element in Equals but left out of the hash code; lists that differ
		/// still give equal hashes.
		/// </summary>
		public List<int> AlignmentMarkIds;


		public bool Equals(AlignmentImageTransforms other)
		{
			if (a11 != other.a11)						return false;
			if (a12 != other.a12)						return false;
			if (a21 != other.a21)						return false;
			if (a22 != other.a22)						return false;
			// The order of mark ids matters for equality only as far as Utils.CompareLists treats
			// it.
			if (!Utils.CompareLists(AlignmentMarkIds, other.AlignmentMarkIds))
														return false;

			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is AlignmentImageTransforms))	return false;

			return Equals((AlignmentImageTransforms) other);
		}

		/// <summary>
		/// Hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Built from the four coefficients only, which keeps the hash consistent with Equals.
			return a11.GetHashCode()
				^ a12.GetHashCode()
				^ a21.GetHashCode()
				^ a22.GetHashCode();
		}

		/// <summary>
		/// Return string representation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Returns fixed text rather than the coefficient values.
			return "Unsure about sequence of a11 a12 a21 a22 and alignment mark ids";
		}
	}
}
