using System.Collections.Generic;
using System.Windows;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// Definition of one review image
	/// </summary>
	/// <remarks>
	/// (Probably this is used when the image are stored
	/// as a single multi image TIFF file. The numbering could be 0 or 1 based.)
	/// </remarks>
	public class ImageSpec
	{
		/// <summary>
		/// Index of image in the TIFF file (1 based).
		/// </summary>
		public int IndexInTiffFile;
		/// <summary>
		/// Image type: 0 or 1 = brighfield,2 - Dark Field Color,3 - Brightfield Color
		/// TYPE NO LONGER AVAILABLE
		/// </summary>
		public int ImageType;

		/// <summary>
		/// Two tokens per image, in the same order FromStrings reads them back.
		/// </summary>
		internal static List<string> ImageSpecListToStringArray(IEnumerable<ImageSpec> imageSpecList)
		{
			var strings = new List<string>();
			// A null list throws here.
			foreach (ImageSpec item in imageSpecList)
			{
				strings.AddRange(item.ToStrings());
			}
			return strings;
		}

		#region Members of IEquatable<ImgageSpec>
		public bool Equals(ImageSpec other)
		{
			if (IndexInTiffFile != other.IndexInTiffFile)
				return false;
			if (ImageType != other.ImageType)
				return false;

			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is ImageSpec))
				return false;

			return Equals((ImageSpec) other);
		}

		/// <summary>
		/// Hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Uses only the index, so specs that differ only in image type hash alike, which still
			// agrees with Equals.
			return IndexInTiffFile.GetHashCode()
					^ IndexInTiffFile.GetHashCode();
		}

		/// <summary>
		/// Convert ImageSpec to string
		/// </summary>
		/// <returns></returns>
		public string[] ToStrings()
		{
			// Written as index then type, matching the read order.
			return new[] {IndexInTiffFile.ToString(), ImageType.ToString()};
		}

		#endregion
	}
}
