/*
 * Defines support types for the wafer loader. WaferTypeHelper converts WaferType to and from
 * one-letter codes and decides whether a wafer type is lifted. An exception hierarchy rooted at
 * WaferLoaderException tags each error with the WaferLoader category and a numeric application
 * error. StatusCommandParameters holds the three integers of a status reply and compares them by
 * value.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Timers;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Rorze.WaferLoader
{
  public static class WaferTypeHelper
  {
    /// <summary>
    /// Normal maps to "N" and Framed to "F". Any other value, such as an integer cast to WaferType,
    /// throws rather than falling back to a default.
    /// </summary>
    public static string WaferType2a(WaferType waferType)
    {
      switch (waferType)
      {
        case WaferType.Normal:
          return "N";
        case WaferType.Framed:
          return "F";
        default:
          throw new ApplicationException(string.Format("Unknown WaferType = {0}", waferType));
      }
    }

    /// <summary>
    /// Inverse of WaferType2a. Because the input is upper-cased, "f" and "F" both give Framed, and
    /// a null string throws from ToUpper before the switch runs.
    /// </summary>
    public static WaferType a2WaferType(string s)
    {
      // there seem to be different notations regarding upper and lower case. better recognize all possibilities
      switch (s.ToUpper())
      {
        case "F":
          return WaferType.Framed;
        case "N":
          return WaferType.Normal;
        default:
          // Unknown codes, including the empty string, throw, and the message quotes the text as
          // passed in, not upper-cased.
          throw new ApplicationException(string.Format("Unknown WaferType = '{0}'", s));
      }
    }

    /// <summary>
    /// Normal wafers are lifted (true) and framed ones are not (false). Unlisted values throw
    /// instead of guessing.
    /// </summary>
    public static Boolean WaferType2LiftWafer(WaferType waferType)
    {
      switch (waferType)
      {
        case WaferType.Normal:
          return true;
        case WaferType.Framed:
          return false;
        default:
          throw new ApplicationException(string.Format("Cannot decide whether to lift the wafer or not. WaferType = {0}", waferType));
      }
    }
  }
  #region exceptions

  /// <summary>
  /// The root of exceptions generatet by this assembly
  /// </summary>
  [Serializable]
  public class WaferLoaderException : WELRORAApplicationException
  {
    /// <summary>
    /// Every constructor that passes a message hands this category to the base together with the
    /// ApplicationErrors value cast to int.
    /// </summary>
    private const ErrorCategory errorCategory = ErrorCategory.WaferLoader;

    internal WaferLoaderException() { }

    internal WaferLoaderException(string message, ApplicationErrors error)
      : base(message, errorCategory, (int)error)
    { }

    internal WaferLoaderException(string message, ApplicationErrors error, Exception inner)
      : base(message, errorCategory, (int)error, inner)
    { }
  }

  /// <summary>
  /// These exception classes have no access modifier, so they are internal to the assembly. They
  /// only forward to the base and add no state, which lets callers catch them by type.
  /// </summary>
  [Serializable]
  class RorzeCommunicationException : WaferLoaderException
  {
    public RorzeCommunicationException(string message, ApplicationErrors applicationError)
      : base(message, applicationError)
    {
    }

    public RorzeCommunicationException(string message, ApplicationErrors applicationError, Exception inner)
      : base(message, applicationError, inner)
    {
    }
  }

  [Serializable]
  class WaferTypeUnknownException : WaferLoaderException
  {
    public WaferTypeUnknownException(string message, ApplicationErrors applicationError)
      : base(message, applicationError)
    {
    }

    public WaferTypeUnknownException(string message, ApplicationErrors applicationError, Exception inner)
      : base(message, applicationError, inner)
    {
    }
  }

  #endregion

  /// <summary>
  /// The return parameters of the Status command from the WaferLoader
  /// </summary>
  class StatusCommandParameters : IEquatable<StatusCommandParameters>
  {
    public int Error;
    public int WaferPresent;
    public int Status;

    #region IEquatable<StatusCommandParameters> Member

    /// <summary>
    /// All three fields must match. Evaluation stops at the first field that differs.
    /// </summary>
    public bool Equals(StatusCommandParameters other)
    {
      if (this.Error != other.Error) return false;
      if (this.WaferPresent != other.WaferPresent) return false;
      if (this.Status != other.Status) return false;

      return true;
    }

    public override bool Equals(object other)
    {
      // The is test fails for null and for other types, so both return false.
      if (other is StatusCommandParameters)
      {
        return Equals((StatusCommandParameters)other);
      }

      return false;
    }

    public override int GetHashCode()
    {
      // Int32.GetHashCode returns the value itself, so equal instances always hash alike.
      // Collisions are possible, though: Error 1, WaferPresent 1, Status 0 gives 1^1^0 = 0, the
      // same hash as all zeros.
      return Error.GetHashCode() ^ WaferPresent.GetHashCode() ^ Status.GetHashCode();
    }

    public override string ToString()
    {
      StringBuilder buf = new StringBuilder();

      buf.Append(string.Format("Error: {0}", Error));
      buf.Append(string.Format("WaferPresent: {0}", WaferPresent));
      // Only this segment uses AppendLine, so with Error 0, WaferPresent 1 and Status 2 the result
      // is "Error: 0WaferPresent: 1Status: 2" followed by a newline.
      buf.AppendLine(string.Format("Status: {0}", Status));

      return buf.ToString();
    }

    #endregion
  }
}
