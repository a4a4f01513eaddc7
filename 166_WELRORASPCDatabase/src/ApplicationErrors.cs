/*
 * Enumerates application-category error codes, with Unspecified fixed at 0 and later members
 * numbered upward.
 */
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;

namespace WELRORA.SPCDatabase
{
    [ErrorCategory(ErrorCategory.Application)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        NoMethodFactory,
        EmptyAutomation,
        /// <summary>
        /// Implicitly 3, so inserting a member above it shifts this value.
        /// </summary>
        SampleNotFound,
        UnderlyingMethodIsEmpty
    }
}
