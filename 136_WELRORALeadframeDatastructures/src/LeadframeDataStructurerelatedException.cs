/*
 * Carries a leadframe, magazine or handling parameter error code to the common application
 * exception.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Base of the exceptions about leadframe, magazine and handling parameters.
    /// </summary>
    [Serializable]
    public class LeadframeDataStructurerelatedException : WELRORAApplicationException
    {
        /// <summary>
        /// Being internal, both constructors can only be called from inside this assembly.
        /// </summary>
        internal LeadframeDataStructurerelatedException(string message, ApplicationErrorsLeadframeDataStructureRelated error)
            : base(message, error)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as the inner exception.
        /// </summary>
        internal LeadframeDataStructurerelatedException(string message, ApplicationErrorsLeadframeDataStructureRelated error, Exception inner)
            : base(message, error, inner)
        {
        }
    }
}
