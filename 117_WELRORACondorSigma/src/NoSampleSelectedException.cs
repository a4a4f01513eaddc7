/*
 * Exception for when no sample is selected. It passes only the message and the NoSampleSelected
 * code to the base class.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [Serializable]
    public class NoSampleSelectedException : CondorSigmaException
    {
        private const ApplicationErrors defaultApplicationError = ApplicationErrors.NoSampleSelected;
        public NoSampleSelectedException(string message) : base(message, defaultApplicationError)
        {
        }
    }
}
