/*
 * Exposes content comparison as extension methods on any object. Each overload forwards its
 * arguments to the matching Comparing.EqualsByContent overload, with checkFields false unless
 * given and an optional depth limit taken as an unsigned maxDepth.
 */
namespace PRIDALIN.Core.Extensions {
    using Core.ObjectModel;
    using System;
    using System.Reflection;

#pragma warning disable 1591
    public static class ObjectExtensions {
        public static bool EqualsByContent(this object left, object right, bool checkFields = false) {
            return Comparing.EqualsByContent(left, right, checkFields);
        }

        public static bool EqualsByContent(this object left, object right, uint maxDepth, bool checkFields = false) {
            return Comparing.EqualsByContent(left, right, maxDepth, checkFields);
        }

        /// <summary>
        /// The exclusion callback is wrapped in a new lambda with the same four parameters and
        /// passed on, and its result is returned unchanged.
        /// </summary>
        public static bool EqualsByContent(this object left, object right, Func<PropertyInfo, Type, object, object, bool> checkExclusion, bool checkFields = false) {
            return Comparing.EqualsByContent(left, right, (p, t, o1, o2) => checkExclusion(p, t, o1, o2), checkFields);
        }

        public static bool EqualsByContent(this object left, object right, Func<PropertyInfo, Type, object, object, bool> checkExclusion, uint maxDepth, bool checkFields = false) {
            return Comparing.EqualsByContent(left, right, (p, t, o1, o2) => checkExclusion(p, t, o1, o2), maxDepth, checkFields);
        }
    }
#pragma warning restore 1591

}
