/*
 * Describes the sample size as a field count plus shape dimensions in mm. The circular shape sets
 * one field (diameter) and the rectangular shape sets two (length, width). Equality and hashing
 * chain through the base field count. ToString writes the values space-separated, so a 200 mm
 * circle gives "1 200".
 */
using System;

namespace WELRORA.WaferMapImportKlarf
  {
  /// <summary>
  /// The abstract base supplies the field count and its hash, but leaves Equals(object) to the
  /// subclasses.
  /// </summary>
  public abstract class SampleSize
    {
    public int NumberOfFields;

    public bool Equals(SampleSize other)
      {
      if (NumberOfFields != other.NumberOfFields)
        return false;
      return true;
      }

    public override int GetHashCode()
      {
      return NumberOfFields.GetHashCode();
      }
    }

  /// <summary>
  /// Wafer of circular shape
  /// </summary>
  public class SampleSizeCircular : SampleSize
    {
    public int DiameterInMm;

    public SampleSizeCircular()
      {
      NumberOfFields = 1;
      }

    public bool Equals(SampleSizeCircular other)
      {
      if (!base.Equals(other))
        return false;
      if (DiameterInMm != other.DiameterInMm)
        return false;
      return true;
      }

    /// <summary>
    /// The type test means a circular size never equals a rectangular one.
    /// </summary>
    public override bool Equals(object other)
      {
      if (!(other is SampleSizeCircular))
        return false;
      return Equals((SampleSizeCircular)other);
      }

    public override int GetHashCode()
      {
      return base.GetHashCode() ^
        DiameterInMm.GetHashCode();
      }

    public override string ToString()
      {
      return string.Format("{0} {1}", NumberOfFields, DiameterInMm);
      }
    }

  /// <summary>
  /// Wafer of rectangular shape
  /// </summary>
  public class SampleSizeRectangular : SampleSize
    {
    public int LengthInMm;
    public int WidthInMm;

    public SampleSizeRectangular()
      {
      NumberOfFields = 2;
      }

    public bool Equals(SampleSizeRectangular other)
      {
      if (!base.Equals(other))
        return false;
      if (LengthInMm != other.LengthInMm)
        return false;
      if (WidthInMm != other.WidthInMm)
        return false;
      return true;
      }

    public override bool Equals(object other)
      {
      if (!(other is SampleSizeRectangular))
        return false;
      return Equals((SampleSizeRectangular)other);
      }

    public override int GetHashCode()
      {
      return base.GetHashCode() ^
        LengthInMm.GetHashCode()
        ^ WidthInMm.GetHashCode();
      }

    /// <summary>
    /// For example, length 100 and width 50 give "2 100 50".
    /// </summary>
    public override string ToString()
      {
      return string.Format("{0} {1} {2}", NumberOfFields, LengthInMm, WidthInMm);
      }

    }
  }
