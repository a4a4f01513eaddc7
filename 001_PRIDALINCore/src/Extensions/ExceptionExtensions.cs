/*
 * Formats an exception as its type name, message and stack trace; in recursive mode it appends the
 * whole inner-exception chain, each link prefixed with "Inner".
 */
using System;

namespace PRIDALIN.Core.Extensions {
    public static class ExceptionExtensions {
        public static string ToStackTraceString(this Exception exception) {
            return ToStackTraceString(exception, true);
        }
        public static string ToStackTraceString(this Exception exception, bool recursive) {
            if (exception == null) {
                return string.Empty;
            }
            string result = string.Format("{0} with Message: {1}", exception.GetType().Name, exception.Message);
            if (!string.IsNullOrEmpty(exception.StackTrace)) {
                result = result + Environment.NewLine + exception.StackTrace;
            }
            if (!recursive) {
                return result;
            }
            // Recursion ends at a null inner exception, which yields an empty string. For example,
            // an outer exception with one inner exception gives two blocks, the second starting
            // "Inner ArgumentException with Message: ...".
            string innerText = ToStackTraceString(exception.InnerException, true);
            if (string.IsNullOrEmpty(innerText)) {
                return result;
            }
            result = result + Environment.NewLine + "Inner " + innerText;
            return result;
        }

    }
}
