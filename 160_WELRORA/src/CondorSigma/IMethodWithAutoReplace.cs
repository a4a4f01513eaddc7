/*
 * Method able to do an automatic replace on a tester. Its touchdown switch and parameters are used
 * for cleaning.
 */
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public interface IMethodWithAutoReplace
    {
        bool EnableTouchdownForCleaning { get; set; }
        TouchdownParameters TouchdownParametersForCleaning { get; set; }
        void PerformAutoReplace(ITester tester);
    }
}
