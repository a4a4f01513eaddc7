namespace WELRORA.UtilsManaged
{
    // The unit enums: each member's name is what SiUnits shows for it. Parts of the program spell
    // some units differently (N, Newton, UNIT_N); every spelling in use is a member.

    public enum EnUnitQuantity
    {
        N, mN, cN, kN, gf, mgf, kgf,
        m, mm, um, inch, mil,
        g, mg, kg,
        s, ms,
        degree, rad,
        degreesC, degreesF, K,
        J, mJ,
        meterPerSec,
        Force, Length, MassQuantity, Time, Energy,
        Newton, KiloNewton, KilogramForce,
        QUANTITY_N, QUANTITY_um, QUANTITY_kg, QUANTITY_s, QUANTITY_J,
        UnitForceNewton, UnitForcePoundForce, UnitLengthMetre, UnitLengthInches, UnitMassGram, UnitTimeSecond, UnitEnergyJoule,
    }

    public enum EnForceUnit
    {
        N, gf, Newton, GramForce, Gf, UNIT_N,
    }

    public enum EnLengthUnit
    {
        mm, m, inch, Meter, Metre, UNIT_um,
    }

    public enum EnMassUnit
    {
        kg, Kg, UNIT_kg,
    }

    public enum EnTimeUnit
    {
        s, Second, UNIT_s,
    }

    public enum EnAngleUnit
    {
        degree, rad, Degree, Degrees, UNIT_deg,
    }

    public enum EnTemperatureUnit
    {
        degreesC, degreesF, K, Celsius, Degrees, UNIT_C,
    }

    public enum EnEnergyUnit
    {
        J, Joule, UNIT_J,
    }

    public enum EnPercentageUnit
    {
        percentage, promille,
    }

    /// <summary>
    /// Groups of functions that a "test OK" run calls, see <see cref="TestOkCallableFunctionAttribute"/>.
    /// </summary>
    public enum TestOkGroups
    {
        General, Main, AllModules, MeasurementUnit, DSP, HardwarePartD, FirmwareNeedsToBeRunning, TestOkCommandGroup1, TestOkCommandGroup2,
    }
}
