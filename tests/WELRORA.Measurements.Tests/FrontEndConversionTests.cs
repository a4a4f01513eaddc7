using WELRORA.FrontEnd;
using Xunit;

/// <summary>
/// The front end's conversions between register words and physical values.
/// </summary>
public class FrontEndConversionTests
{
    [Fact]
    public void TemperatureConverterFromCalibrationPointsGivesTheirTemperatures()
    {
        var converter = TemperatureConverterLinear.FromMeasuredPoints();

        Assert.Equal(15.0, converter.ADCountsToDegreesCelsius(12431), 6);
        Assert.Equal(25.0, converter.ADCountsToDegreesCelsius(11662), 6);
    }

    [Fact]
    public void ZeroDacVoltageJustBelowVRefGivesTheTopWord()
    {
        Assert.Equal(0x8000, ADCFrontEndShared.ZeroDACVRefToReg01(2.048, 4.096));
        Assert.Equal(65535, ADCFrontEndShared.ZeroDACVRefToReg01(4.096 * 65535.8 / 65536.0, 4.096));
    }

    [Fact]
    public void CoarseOffsetChoicesAreScaledByTheExternalReference()
    {
        var frontEnd = new ADCFrontEnd();

        // Entries 16 on hold the table as is, so entry 17 is table value 1, at the external 2.5 V.
        Assert.Equal((1 * 0.00085 * frontEnd.VRef * 1000).ToString("F2"), frontEnd.CoarseOffsetValuesDependingOnVRef[17]);
    }

    [Fact]
    public void OverScaleCodeSevenHasNoThreshold()
    {
        var frontEnd = new ADCFrontEndEeprom { Reg05_Cfg2OverUnder = 0x0038 };

        Assert.True(double.IsNaN(frontEnd.OverScaleThreshold));
    }
}
