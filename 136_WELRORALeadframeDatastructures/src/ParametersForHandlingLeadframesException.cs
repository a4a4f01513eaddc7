/*
 * Exception for problems with the leadframe handling parameters: it stores nothing itself and
 * relays its message, ApplicationErrorsLeadframeDataStructureRelated value and optional inner
 * exception to LeadframeDataStructurerelatedException.
 */
using System;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Used when leadframe related exceptions occur
    /// </summary>
    [Serializable]
    public class ParametersForHandlingLeadframesException : LeadframeDataStructurerelatedException
    {
        /// <summary>
        /// Internal, so this exception is created only within this assembly.
        /// </summary>
        internal ParametersForHandlingLeadframesException(
            string message,
            ApplicationErrorsLeadframeDataStructureRelated error) : base(message, error)
        {
        }

        /// <summary>
        /// Forwards the exception that caused the failure as inner.
        /// </summary>
        internal ParametersForHandlingLeadframesException(
            string message,
            ApplicationErrorsLeadframeDataStructureRelated error,
            Exception inner) : base(message, error, inner)
        {
        }
    }
}
