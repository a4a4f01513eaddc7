/*
 * Keeps process-wide static state, namely the unit settings to use and the last test result type
 * chosen, and sets the shared current-test-result unit preset to match that type. Unit settings
 * must be supplied first, through SetUnitSettings or the User overload. Until then
 * SetUserUnitforTestResult(type) does nothing and GetCurrentTestresultType returns the enum's
 * default value.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
  public class TestResultUnitSettings
  {
    /// <summary>
    /// Static fields, so every caller in the process shares one type and one settings object.
    /// </summary>
    internal static TestResultType _type;
    internal static UnitSettings _unitsettings;

    public static TestResultType GetCurrentTestresultType()
    {
      return _type;
    }

    public static void SetUnitSettings(UnitSettings unitsettings)
    {
      _unitsettings = unitsettings;
    }


    /// <summary>
    /// Sets the preset to the proper unit for the testresult type that should be formatted.
    /// The static unitsettings need to be selected first.
    /// </summary>
    /// <param name="type"></param>
    /// <summary>
    /// Selects the unit settings of the user (when the user has any) and sets the preset for
    /// the testresult type.
    /// </summary>
    public static void SetUserUnitforTestResult(User user, TestResultType type)
    {
      // Settings are replaced only when the user has some; otherwise the previously selected
      // settings stay in effect and the type is applied with them.
      if (user?.UserUnitSettings != null)
      {
        _unitsettings = user.UserUnitSettings;
      }
      SetUserUnitforTestResult(type);
    }

    public static void SetUserUnitforTestResult(TestResultType type)
    {

      // Returning before the type is recorded leaves both _type and the preset at their earlier
      // values.
      if (_unitsettings == null)
      {
        return;
      }

      _type = type; // remember the current testresult type, to find out later for plausibility checks.

      // Distance, width and height use the preferred length unit, and angle and energy use their
      // preferred units. ADC averages get a fixed "AD" label with factor 1.0 and format "{0:n1}"
      // (one decimal place). Area, pressure, force slope, percentage, torque and custom copy a
      // preset's unit, factor and format, and any other type falls back to the preferred force
      // unit.
      switch (_type)
      {
        case TestResultType.Distance:
          UnitCurrentTestResultPreset.Set(_unitsettings.PreferredLengthUnit);
          break;
        case TestResultType.Width:
          UnitCurrentTestResultPreset.Set(_unitsettings.PreferredLengthUnit);
          break;
        case TestResultType.Height:
          UnitCurrentTestResultPreset.Set(_unitsettings.PreferredLengthUnit);
          break;
        case TestResultType.Area:
          UnitCurrentTestResultPreset.Set(UnitAreaPreset.Unit, UnitAreaPreset.Factor, UnitAreaPreset.Format);
          break;
        case TestResultType.Angle:
          UnitCurrentTestResultPreset.Set(_unitsettings.PreferredAngleUnit);
          break;
        case TestResultType.EnergyEndValue:
          UnitCurrentTestResultPreset.Set(_unitsettings.PreferredEnergyUnit);
          break;
        case TestResultType.EnergyPeakValue:
          UnitCurrentTestResultPreset.Set(_unitsettings.PreferredEnergyUnit);
          break;
        case TestResultType.ADCAvgValue:
          UnitCurrentTestResultPreset.Set("AD", 1.0, "{0:n1}");
          break;
        case TestResultType.ADCAvgTempValue:
          UnitCurrentTestResultPreset.Set("AD", 1.0, "{0:n1}");
          break;
        case TestResultType.Pressure:
          UnitCurrentTestResultPreset.Set(UnitPressurePreset.Unit, UnitPressurePreset.Factor, UnitPressurePreset.Format);
          break;
        case TestResultType.ForceSlope:
          UnitCurrentTestResultPreset.Set(UnitForceSlopePreset.Unit, UnitForceSlopePreset.Factor, UnitForceSlopePreset.Format);
          break;
        case TestResultType.Percentage:
          UnitCurrentTestResultPreset.Set(UnitPercentagePreset.Unit, UnitPercentagePreset.Factor, UnitPercentagePreset.Format);
          break;
        case TestResultType.Torque:
          UnitCurrentTestResultPreset.Set(UnitTorquePreset.Unit, UnitTorquePreset.Factor, UnitTorquePreset.Format);
          break;
        case TestResultType.Custom:
          UnitCurrentTestResultPreset.Set(UnitCustomPreset.Unit, UnitCustomPreset.Factor, UnitCustomPreset.Format);
          break;
        default:
          UnitCurrentTestResultPreset.Set(_unitsettings.PreferredForceUnit);
          break;
      }
    }

  }
}
