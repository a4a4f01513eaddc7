using WELRORA.UtilsManaged;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// Teaching location good to correct rough alignment in XY
	/// </summary>
	public class AlignmentImage : AlignmentPoint
	{
		/// <summary>
		/// Index of the image in the TIFF file
		/// </summary>
		public int ImageIndexInTiffFile;

		public bool Equals(AlignmentImage other)
		{
			// Compares the inherited mark id and position first; the image index only matters when
			// those match.
			if (!base.Equals(other))					return false;
			if (ImageIndexInTiffFile != other.ImageIndexInTiffFile)		
														return false;

			return true;
		}

		public override bool Equals(object other)
		{
			// An AlignmentPoint that is not an AlignmentImage never equals one, even with the same
			// mark id and position.
			if (!(other is AlignmentImage))				return false;

			return Equals((AlignmentImage) other);
		}

		/// <summary>
		/// Hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return base.GetHashCode()
					^ ImageIndexInTiffFile.GetHashCode();
		}

		/// <summary>
		/// Return truncated string representation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Unlike the base, this format uses the current culture for the image index.
			return string.Format("{0} {1}"
				, base.ToString()
				, ImageIndexInTiffFile);
		}
	}
}
