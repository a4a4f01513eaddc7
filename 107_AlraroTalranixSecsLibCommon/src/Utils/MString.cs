/*
 * Matches strB against pattern strA, where '*' matches any run and '?' any one character; the
 * three-argument overload lowercases both first.
 */
using System;

namespace Alraro.Talranix.SecsLib.Common.Utils
{
  public class MString
  {
    public static bool CompareWWc(string strA, string strB, bool ignoreCase)
    {
      if (ignoreCase) return CompareWWc(strA.ToLower(), strB.ToLower());

      return CompareWWc(strA, strB);
    }

    public static bool CompareWWc(string strA, string strB)
    {
      for (int i = 0; i < strA.Length; i++)
      {
        if (strA[i] == '*')
        {
          if (i == strA.Length - 1) return true;

          strA = strA.Substring(i + 1);

          // Tries each suffix of strB from i; e.g. "a*c" against "abc" tests "bc", then "c", which
          // matches.
          for (int j = i; j < strB.Length; j++)
          {
            if (CompareWWc(strA, strB.Substring(j)))
              return true;
          }

          return false;
        }
        else
          if ((i >= strB.Length || (strA[i] != strB[i] && strA[i] != '?')))
            return false;
      }

      return (strA.Length == strB.Length);
    }
  }
}
