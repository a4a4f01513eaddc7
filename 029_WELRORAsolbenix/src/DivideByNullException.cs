/*
 * Exception whose constructor passes the caller's message to ApplicationException.
 */
using System;

namespace WELRORA.solbenix
{
    public class DivideByNullException : ApplicationException
    {
        public DivideByNullException(string msg)
            : base(msg)
        {
        }
    }
}
