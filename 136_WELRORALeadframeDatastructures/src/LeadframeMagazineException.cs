/*
 * Exception for magazine problems: each constructor passes its message and
 * ApplicationErrorsLeadframeDataStructureRelated value unchanged to
 * LeadframeDataStructurerelatedException and adds no state.
 */
using System;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Used when leadframe magazine related exceptions occur
    /// </summary>
    [Serializable]
    public class LeadframeMagazineException : LeadframeDataStructurerelatedException
    {
        /// <summary>
        /// Internal, so only this assembly can raise it; callers elsewhere can only catch it.
        /// </summary>
        internal LeadframeMagazineException(
            string message,
            ApplicationErrorsLeadframeDataStructureRelated error) : base(message, error)
        {
        }

        /// <summary>
        /// Also forwards the causing exception as inner.
        /// </summary>
        internal LeadframeMagazineException(
            string message,
            ApplicationErrorsLeadframeDataStructureRelated error,
            Exception inner) : base(message, error, inner)
        {
        }
    }
}
