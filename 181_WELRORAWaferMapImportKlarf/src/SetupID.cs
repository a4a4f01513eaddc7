/*
 * Identifies an inspector setup by its setup text and timestamp, and compares and hashes by both.
 */
using System;

namespace WELRORA.WaferMapImportKlarf
  {
  public class SetupID
    {
    public string SetupDataOnInspector { get; set; }

    public DateTime TimeStamp { get; set; }

    public bool Equals(SetupID other)
      {
      if (SetupDataOnInspector != other.SetupDataOnInspector)
        return false;
      if (TimeStamp != other.TimeStamp)
        return false;
      return true;
      }

    public override bool Equals(object other)
      {
      if (!(other is SetupID))
        return false;
      return Equals((SetupID)other);
      }

    public override int GetHashCode()
      {
      int hash = 0;
      if (SetupDataOnInspector != null)
        {
        hash ^= SetupDataOnInspector.GetHashCode();
        }
      hash ^= TimeStamp.GetHashCode();

      return hash;
      }

    /// <summary>
    /// Writes the text in double quotes, then a space, then the timestamp formatted with the
    /// caller's format string; text abc gives "abc" followed by that timestamp.
    /// </summary>
    public string ToString(string dateParseFormat)
      {
      return string.Format("\"{0}\" {1}", SetupDataOnInspector, TimeStamp.ToString(dateParseFormat));
      }

    }
  }
