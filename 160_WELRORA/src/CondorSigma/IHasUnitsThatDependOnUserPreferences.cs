/*
 * Marks objects whose units follow user preferences and can be re-applied on request.
 */
namespace WELRORA.CondorSigma
{
    public interface IHasUnitsThatDependOnUserPreferences
    {
        void ApplyUserUnits();
    }
}
