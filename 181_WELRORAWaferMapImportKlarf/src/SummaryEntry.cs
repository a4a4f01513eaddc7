/*
 * Holds one summary row: test number, defect count, defect density, dies inspected and defective
 * dies. It converts the row to and from space-separated text. A list of SummarySpec flags fixes
 * which fields appear and in what order. SpecFlagsFromStrings and SpecFlagsToString convert that
 * flag list, while FromStrings and ToString map values positionally onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace WELRORA.WaferMapImportKlarf
  {
  public class SummaryEntry : IEquatable<SummaryEntry>
    {
    public int TestNo;
    public int NumberOfDefects;
    public double DefectDensity;
    public int NumberOfDiesInspected;
    public int NumberOfDefectiveDies;

    /// <summary>
    /// Converts the vector of strings into a vector of SpecFlags
    /// </summary>
    internal static List<SummarySpec> SpecFlagsFromStrings(IList<string> strings, int startIndex)
      {
      // Reads from startIndex on and skips null or empty entries. Names are parsed
      // case-sensitively by Enum.Parse, which throws on an unknown name. For example, startIndex 1
      // of ["x", "TESTNO", "", "NDEFECT"] gives [TESTNO, NDEFECT].
      var flags = new List<SummarySpec>();
      for (int i = startIndex; i < strings.Count; i++)
        {
        var s = strings[i];
        if (!string.IsNullOrEmpty(s))
          {
          SummarySpec flag = (SummarySpec)Enum.Parse(typeof(SummarySpec), s);
          flags.Add(flag);
          }
        }
      return flags;
      }

    /// <summary>
    /// Inverse of SpecFlagsFromStrings: [TESTNO, NDEFECT] gives "TESTNO NDEFECT".
    /// </summary>
    internal static string SpecFlagsToString(IEnumerable<SummarySpec> singleSpecFlags)
      {
      var sl = new List<string>();
      foreach (var s in singleSpecFlags)
        {
        sl.Add(s.ToString());
        }
      return string.Join(" ", sl);
      }

    /// <summary>
    /// Writes one value per flag, in flag order. Density uses the invariant culture, so its decimal
    /// separator is always a dot. Any flag without a case here throws WaferMapKlarfException.
    /// </summary>
    internal string ToString(IEnumerable<SummarySpec> singleSummarySpecFlags)
      {
      var sl = new List<string>();
      foreach (var flag in singleSummarySpecFlags)
        {
        switch (flag)
          {
          case SummarySpec.TESTNO:
            sl.Add(TestNo.ToString());
            break;
          case SummarySpec.NDEFECT:
            sl.Add(NumberOfDefects.ToString());
            break;
          case SummarySpec.DEFDENSITY:
            sl.Add(DefectDensity.ToString(CultureInfo.InvariantCulture));
            break;
          case SummarySpec.NDIE:
            sl.Add(NumberOfDiesInspected.ToString());
            break;
          case SummarySpec.NDEFDIE:
            sl.Add(NumberOfDefectiveDies.ToString());
            break;
          default:
            throw new WaferMapKlarfException(string.Format("Wrong flag '{0}'", flag));
          }
        }
      return string.Join(" ", sl);
      }

    /// <summary>
    /// Pairs the i-th string with the i-th flag, so there must be at least as many flags as
    /// strings; fields without a flag stay 0. For example, flags [TESTNO, NDEFECT, DEFDENSITY] with
    /// ["1", "12", "0.5"] give TestNo 1, 12 defects and density 0.5. ToString with the same flags
    /// writes this back as "1 12 0.5".
    /// </summary>
    internal static SummaryEntry FromStrings(IList<SummarySpec> singleSummarySpecFlags, IList<string> strings)
      {
      var se = new SummaryEntry();
      for (int i = 0; i < strings.Count; i++)
        {
        var flag = singleSummarySpecFlags[i];
        var s = strings[i];
        switch (flag)
          {
          case SummarySpec.TESTNO:
            se.TestNo = int.Parse(s);
            break;
          case SummarySpec.NDEFECT:
            se.NumberOfDefects = int.Parse(s);
            break;
          case SummarySpec.DEFDENSITY:
            se.DefectDensity = double.Parse(s, CultureInfo.InvariantCulture);
            break;
          case SummarySpec.NDIE:
            se.NumberOfDiesInspected = int.Parse(s);
            break;
          case SummarySpec.NDEFDIE:
            se.NumberOfDefectiveDies = int.Parse(s);
            break;
          default:
            throw new WaferMapKlarfException(string.Format("Wrong flag '{0}'", flag));
          }
        }

      return se;
      }

    /// <summary>
    /// Every field is compared exactly, including the double density, so densities parsed from
    /// differently rounded text are unequal.
    /// </summary>
    public bool Equals(SummaryEntry other)
      {
      if (TestNo != other.TestNo)
        return false;
      if (NumberOfDefects != other.NumberOfDefects)
        return false;
      if (DefectDensity != other.DefectDensity)
        return false;
      if (NumberOfDiesInspected != other.NumberOfDiesInspected)
        return false;
      if (NumberOfDefectiveDies != other.NumberOfDefectiveDies)
        return false;
      return true;
      }

    public override bool Equals(object other)
      {
      if (!(other is SummaryEntry))
        return false;
      return Equals((SummaryEntry)other);
      }

    public override int GetHashCode()
      {
      return TestNo.GetHashCode() ^ NumberOfDefects.GetHashCode() ^
        DefectDensity.GetHashCode() ^ NumberOfDiesInspected.GetHashCode() ^ NumberOfDefectiveDies.GetHashCode();
      }

    }
  }
