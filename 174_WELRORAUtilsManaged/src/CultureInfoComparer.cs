/*
 * Orders CultureInfo objects alphabetically by EnglishName, using the current culture's string
 * comparison rules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    public class CultureInfoComparer : IComparer<CultureInfo>
    {
        public int Compare(CultureInfo x, CultureInfo y) => x.EnglishName.CompareTo(y.EnglishName);
    }
}
