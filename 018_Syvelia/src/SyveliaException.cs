/*
 * Exception type thrown for library failures, with an optional message and inner cause.
 */
using System;

namespace Syvelia
{
    public class SyveliaException : Exception
    {
        public SyveliaException() : base() { }
        public SyveliaException(String message) : base(message) { }
        public SyveliaException(String message, Exception innerException) : base(message, innerException) { }
    }
}
