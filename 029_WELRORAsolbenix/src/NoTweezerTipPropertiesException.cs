/*
 * Message-less ApplicationException; only its type identifies the failure.
 */
using System;

namespace WELRORA.solbenix
{
    public class NoTweezerTipPropertiesException : ApplicationException
    {
        public NoTweezerTipPropertiesException()
        {
        }
    }
}
