/*
 * ApplicationException whose constructor passes the caller's message straight through.
 */
using System;

namespace WELRORA.solbenix
{
    public class TweezerFirmwareProblem : ApplicationException
    {
        public TweezerFirmwareProblem(string msg)
            : base(msg)
        {
        }
    }
}
