/*
 * Leadframe-parameter exception; its constructors add no fields and forward message, error value
 * and optional inner exception to LeadframeDataStructurerelatedException.
 */
using System;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Used when leadframe related exceptions occur
    /// </summary>
    [Serializable]
    public class LeadframeParametersException : LeadframeDataStructurerelatedException
    {
        /// <summary>
        /// Internal constructor, so only this assembly throws it while outside code catches it.
        /// </summary>
        internal LeadframeParametersException(
            string message,
            ApplicationErrorsLeadframeDataStructureRelated error) : base(message, error)
        {
        }

        /// <summary>
        /// Forwards the underlying exception as inner.
        /// </summary>
        internal LeadframeParametersException(
            string message,
            ApplicationErrorsLeadframeDataStructureRelated error,
            Exception inner) : base(message, error, inner)
        {
        }
    }
}
