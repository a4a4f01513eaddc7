/*
 * Message-less base class; handlers catching it also catch its subclasses.
 */
using System;

namespace WELRORA.solbenix
{
    public class ForceOffsetException : ApplicationException
    {
        public ForceOffsetException()
        {
        }
    }
}
