/*
 * Supplies the preferred force unit and whether force auto-ranging is enabled.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public interface IPreferredForceUnitProvider
    {
        EnForceUnit PreferredForceUnit { get; }
        bool EnableAutoRangingForce { get; }
    }
}
