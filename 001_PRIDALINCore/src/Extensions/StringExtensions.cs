/*
 * Provides two groups of string helpers. IndexOfAny finds the earliest position at which any of
 * several substrings occurs, and its shorter overloads fill in the search window and default to
 * culture-sensitive comparison. ChangeType converts a string to a given type, matching enum member
 * names first and otherwise using Convert.ChangeType.
 */
namespace PRIDALIN.Core.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Provides extensions for standard strings
    /// </summary>
    public static class StringExtensions {
        #region IndexOfAny
        public static int IndexOfAny(this string self, IEnumerable<string> values, int startIndex, int count, StringComparison comparisonType) {
            int firstPos = int.MaxValue;

            foreach (var value in values) {
                var pos = self.IndexOf(value, startIndex, count, comparisonType);
                if (pos >= 0) {
                    // After a hit the window shrinks to end before it, so later values are
                    // searched only ahead of the best hit. For example, "abcabc" with {"c","b"}
                    // finds "c" at 2, narrows count to 2, then finds "b" at 1.
                    count = pos - startIndex;
                    if (firstPos > pos) {
                        firstPos = pos;
                    }
                }
            }

            // int.MaxValue marks that no value was found and is turned into -1.
            return firstPos == int.MaxValue ? -1 : firstPos;
        }

        public static int IndexOfAny(this string self, IEnumerable<string> values) {
            return IndexOfAny(self, values, StringComparison.CurrentCulture);
        }

        public static int IndexOfAny(this string self, IEnumerable<string> values, int startIndex) {
            return IndexOfAny(self, values, startIndex, StringComparison.CurrentCulture);
        }

        public static int IndexOfAny(this string self, IEnumerable<string> values, int startIndex, int count) {
            return IndexOfAny(self, values, startIndex, count, StringComparison.CurrentCulture);
        }

        public static int IndexOfAny(this string self, IEnumerable<string> values, StringComparison comparisonType) {
            return IndexOfAny(self, values, 0, self.Length, comparisonType);
        }

        public static int IndexOfAny(this string self, IEnumerable<string> values, int startIndex, StringComparison comparisonType) {
            // The window runs from startIndex to the end of the string.
            return IndexOfAny(self, values, startIndex, self.Length - startIndex, comparisonType);
        }
        #endregion

        public static T ChangeType<T>(this string self) {
            Type t = typeof(T);
            // Enum values are matched by exact, case-sensitive name against public static members,
            // so numeric text such as "1" throws for enums.
            if (t.IsEnum) {
                foreach (var f in t.GetMembers(BindingFlags.Static | BindingFlags.Public)) {
                    if (self == f.Name) {
                        var fieldInfo = f as FieldInfo;
                        if (fieldInfo == null) {
                            break;
                        }
                        return (T)fieldInfo.GetValue(null);
                    }
                }
                throw new InvalidCastException("the given value is not matching the enumeration");
            }
            try {
                return (T)Convert.ChangeType(self, t, null);
            } catch (Exception) {
                // A failed conversion to bool retries as a 64-bit integer and is true only when
                // positive, so "5" gives true and "0" or "-1" give false. Non-integer text throws
                // from that inner call.
                if (t == typeof(bool)) {
                    return (T)(object)(ChangeType<Int64>(self) > 0);
                }
                throw;
            }
        }

        /// <summary>
        /// Any exception from the conversion returns defaultValue instead.
        /// </summary>
        public static T ChangeType<T>(this string self, T defaultValue) {
            try {
                return ChangeType<T>(self);
            } catch {
                return defaultValue;
            }
        }
    }
}
