/*
 * Message-less exception; catching ForceOffsetException also catches this one.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.solbenix
{
    public class ForceOffsetExceedsMaximumvalueException : ForceOffsetException
    {
        public ForceOffsetExceedsMaximumvalueException()
        {
        }
    }
}
