/*
 * Enumerates the kinds of result a test reports, stored as a byte. Every value is explicit, so the
 * number and not the declaration order fixes each member. Each member carries a Description
 * display text, and the type is converted by CustomEnumTypeConverter. The values fall into groups:
 * measured results below 35, custom slots from 100 to 108, and peak and trough slots from 235 to
 * 254.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [TypeConverter(typeof(CustomEnumTypeConverter<TestResultType>))]
    public enum TestResultType : byte
    {
        [Description("Peak force")] ForcePeakValue = 0,
        [Description("End force")] ForceEndValue = 1,
        [Description("Peak energy")] EnergyPeakValue = 2,
        [Description("Total energy")] EnergyEndValue = 3,
        [Description("Distance")] Distance = 4, //ResutlCodeGroupType.ZHeight/Clearence-Height/End of pull
        [Description("Average force")] ForceAvgValue = 5,
        [Description("Force ADC")] ADCAvgValue = 6,
        [Description("Force gauge force")] ForceGaugeForce = 7,
        [Description("Temp ADC")] ADCAvgTempValue = 8,
        [Description("Tensile strength")] Pressure = 9,
        [Description("Std. dev force")] StandardDeviation = 10,
        [Description("Minimum force")] ForceMinimum = 11,
        [Description("Range force")] ForceRange = 12,
        [Description("Slope")] ForceSlope = 13,
        [Description("Percentage")] Percentage = 14,
        [Description("Torque")] Torque = 15,
        /// <summary>
        /// Values 16 and 17 are unused, since Custom jumps from Torque's 15 to 18.
        /// </summary>
        [Description("Custom")] Custom = 18,
        [Description("Width")] Width = 19,
        [Description("Height")] Height = 20,
        [Description("Area")] Area = 21,
        [Description("Angle")] Angle = 22,
        [Description("Touchdown force")] TouchdownForce = 23,
        [Description("Touchdown speed")] TouchdownSpeed = 24,
        [Description("Loop height")] LoopHeight = 25,
        [Description("Probe distance")] ProbeDistance = 26,
        [Description("Custom 1")] Custom1 = 100,
        /// <summary>
        /// From Custom2 to Custom7 the display text differs from the member name, so Custom2 (101)
        /// is shown as "Gold percentage".
        /// </summary>
        [Description("Gold percentage")] Custom2 = 101,
        [Description("Pad lift percentage")] Custom3 = 102,
        [Description("Bond 1 Bond")] Custom4 = 103,
        [Description("Bond 1 Wire")] Custom5 = 104,
        [Description("Bond 2 Bond")] Custom6 = 105,
        [Description("Bond 2 Wire")] Custom7 = 106,
        [Description("Custom 8")] Custom8 = 107,
        [Description("Custom 9")] Custom9 = 108,
        /// <summary>
        /// Peak slot n has the value 234 + n, so MaxPeak05 is 239.
        /// </summary>
        [Description("Peak 01")] MaxPeak01 = 235,
        [Description("Peak 02")] MaxPeak02 = 236,
        [Description("Peak 03")] MaxPeak03 = 237,
        [Description("Peak 04")] MaxPeak04 = 238,
        [Description("Peak 05")] MaxPeak05 = 239,
        [Description("Peak 06")] MaxPeak06 = 240,
        [Description("Peak 07")] MaxPeak07 = 241,
        [Description("Peak 08")] MaxPeak08 = 242,
        [Description("Peak 09")] MaxPeak09 = 243,
        [Description("Peak 10")] MaxPeak10 = 244,
        /// <summary>
        /// Trough slot n has the value 244 + n, so MinPeak10 is 254, one below the byte limit of
        /// 255. ValueTestResult shares 235 with MaxPeak01, so turning 235 back into a name may give
        /// either member.
        /// </summary>
        [Description("Trough 01")] MinPeak01 = 245,
        [Description("Trough 02")] MinPeak02 = 246,
        [Description("Trough 03")] MinPeak03 = 247,
        [Description("Trough 04")] MinPeak04 = 248,
        [Description("Trough 05")] MinPeak05 = 249,
        [Description("Trough 06")] MinPeak06 = 250,
        [Description("Trough 07")] MinPeak07 = 251,
        [Description("Trough 08")] MinPeak08 = 252,
        [Description("Trough 09")] MinPeak09 = 253,
        [Description("Trough 10")] MinPeak10 = 254,
        /// <summary>
        /// From here on (peaks and troughs) the results follow the peak finder settings instead of
        /// being defined by the user.
        /// </summary>
        ValueTestResult = MaxPeak01,
        /// <summary>
        /// These five members hold 27 to 31 even though they are declared after the peaks, because
        /// their values are explicit.
        /// </summary>
        [Description("Offline FMM")] OfflineFMM = 27, [Description("Offline G-code")] OfflineGCode = 28, [Description("Profile depth")] ProfDepth = 29, [Description("Energy")] Energy = 30, [Description("Energy heel calibration")] EnergyHeelCal = 31, // results the 073 repository keeps units for (CollectedDatabaseFunctions.SyncUserUnits)
        // Results that the test screen (168) names.
        [Description("Time")] Time = 32,
        [Description("Deformation")] Deformation = 33,
        [Description("GR&R")] GRR = 34,
    }
}
