/*
 * Defines a serializable exception type that hands its message and ApplicationErrors value to the
 * CoreCondorSigmaException constructor.
 */
using System;

namespace WELRORA.CoreCondorSigma
{
    [Serializable]
    public class LoadportException : CoreCondorSigmaException
    {
        public LoadportException(string msg, ApplicationErrors error) : base(msg, error)
        {
        }
    }
}
