/*
 * Holds a TIFF version and the TIFF classes for alignment and defect images. It is parsed from
 * three strings and written back as one line with the version to one decimal.
 */
using System;
using System.Globalization;

namespace WELRORA.WaferMapImportKlarf
  {
  public class TiffSpec : IEquatable<TiffSpec>
    {
    public double TiffVersion;
    public TiffClass TiffClassAlignmentImages;
    public TiffClass TiffClassDefectImages;

    /// <summary>
    /// The version is parsed with the invariant culture. The class names go through Enum.Parse,
    /// which is case-sensitive and throws on unknown names.
    /// </summary>
    public static TiffSpec FromStrings(string s1, string s2, string s3)
      {
      return new TiffSpec()
        {
        TiffVersion = double.Parse(s1,CultureInfo.InvariantCulture),
        TiffClassAlignmentImages = (TiffClass)Enum.Parse(typeof(TiffClass), s2),
        TiffClassDefectImages = (TiffClass)Enum.Parse(typeof(TiffClass), s3)
        };
      }

    public bool Equals(TiffSpec other)
      {
      if (TiffVersion != other.TiffVersion)
        return false;
      if (TiffClassAlignmentImages != other.TiffClassAlignmentImages)
        return false;
      if (TiffClassDefectImages != other.TiffClassDefectImages)
        return false;
      return true;
      }

    public override bool Equals(object other)
      {
      if (!(other is TiffSpec))
        return false;
      return Equals((TiffSpec)other);
      }

    public override int GetHashCode()
      {
      return TiffVersion.GetHashCode() ^
        TiffClassAlignmentImages.GetHashCode() ^
        TiffClassDefectImages.GetHashCode();
      }

    /// <summary>
    /// F1 writes 1 as "1.0" but rounds any version with more decimals, so such a value does not
    /// compare equal after printing and parsing again.
    /// </summary>
    public override string ToString()
      {
      return string.Format(CultureInfo.InvariantCulture, "{0:F1} {1} {2}", TiffVersion, TiffClassAlignmentImages, TiffClassDefectImages);
      }
    }
  }
