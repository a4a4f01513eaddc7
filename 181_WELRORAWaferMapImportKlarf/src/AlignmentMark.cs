namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// Teaching location good to correct rough alignment in XY
	/// </summary>
	public class AlignmentMark : AlignmentPoint
	{
		/// <summary>
		/// A location in 'Database' coordinates related to this mark
		/// </summary>
		public double XDatabaseCoordinateSystem, YDatabaseCoordinateSystem;	// mm

		/// <summary>
		/// Adds the database coordinates, in mm, to the base mark id and position comparison.
		/// </summary>
		public bool Equals(AlignmentMark other)
		{
			if (!base.Equals(other))					return false;
			if (XDatabaseCoordinateSystem != other.XDatabaseCoordinateSystem)		
														return false;
			if (YDatabaseCoordinateSystem != other.YDatabaseCoordinateSystem)
														return false;

			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is AlignmentMark))	return false;

			return Equals((AlignmentMark) other);
		}

		/// <summary>
		/// Hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Combines the base hash with both database coordinates so equal marks hash alike.
			return base.GetHashCode()
					^ XDatabaseCoordinateSystem.GetHashCode()
					^ YDatabaseCoordinateSystem.GetHashCode();
		}

		/// <summary>
		/// Return truncated string representation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The database coordinates are written unscaled in mm in the current culture, while
			// the base part is scaled and invariant.
			return string.Format( "{0} {1} {2}"
				, base.ToString()
				, XDatabaseCoordinateSystem, YDatabaseCoordinateSystem);
		}
	}
}
