/*
 * Exception for SMEMA failures that carries the SMEMA category and an ApplicationErrors value cast
 * to its integer code.
 */
using System;

namespace WELRORA.Smema
{
    using UtilsManaged;

    [Serializable]
    public class SmemaException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.SMEMA;
        internal SmemaException(string message, ApplicationErrors error) : base( message, errorCategory, (int)error)
        {
        }
    }
}
