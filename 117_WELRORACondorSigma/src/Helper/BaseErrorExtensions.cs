using System.Windows;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma.Helper
{
    /// <summary>
    /// What the error list offers on one line: show it, and resolve it when its exception can be
    /// resolved (<see cref="ResolvableException"/>).
    /// </summary>
    internal static class BaseErrorExtensions
    {
        public static void MessageBoxShow(this BaseError error, Window owner)
        {
            Utils.MessageBoxImpl.MessageBoxShow(owner, error.ToString(), false);
        }

        /// <summary>False when the error's exception offers no resolution or resolving failed.</summary>
        public static bool Resolve(this BaseError error, Window owner)
        {
            return error.Ex is ResolvableException resolvable && resolvable.Resolve(owner);
        }
    }
}
