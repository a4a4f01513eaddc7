/*
 * Settings for a user-defined result: an on/off flag, a description, a decimal count, a formula
 * and a unit. The units that may be chosen come from a separate read-only array.
 */
namespace WELRORA.CondorSigma
{
    public interface IMethodWithCustomMeasurementParameters : IMethod, IMethodRequiringBondTester, IBasicMethod
    {
        bool MeasureCustom { get; set; }
        string CustomDescription { get; set; }
        int CustomDecimals { get; set; }
        string CustomFormula { get; set; }
        string CustomUnit { get; set; }
        string[] SupportedCustomUnits { get; }
    }
}
