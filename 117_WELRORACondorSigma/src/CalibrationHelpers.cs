/*
 * Derives per-weightset averages of temperature and force ADC readings and checks that a
 * temperature calibration cancels the temperature effect. DetermineTempADCandForceADCAverages
 * groups the measurements by weightset and averages each group. It then expresses every group's
 * force average as a ratio to a reference group and traces the tables.
 * VerifyTemperatureCalibration applies a TemperatureCalibrationData built from two coefficients to
 * paired temperature and force averages. It throws a CalibrationException when the first two
 * corrected forces differ.
 */
using System.Collections.Generic;
using System.Linq;
using WELRORA.SharedClasses.Calibration;

namespace WELRORA.CondorSigma;

internal static class CalibrationHelpers
{
    /// <summary>
    /// The two arrays are paired by index, as produced by DetermineTempADCandForceADCAverages. Only
    /// elements 0 and 1 are compared afterwards, so at least two entries are needed or indexing
    /// throws.
    /// </summary>
    internal static void VerifyTemperatureCalibration(double[] averagedTemperatureADCs, double[] averagedForceADCs, double coeff0, double coeff1)
    {
        var temperatureCalibrationData = new TemperatureCalibrationData
        {
            Factor1 = coeff1,
            Factor0 = coeff0
        };
        var calibratedForceAdcs = new double[averagedTemperatureADCs.Length];
        // ReSharper disable once LoopCanBeConvertedToQuery
        for (var i = 0; i < averagedTemperatureADCs.Length; i++)
        {
            // Each force average is corrected with the temperature average of the same group, so
            // the arrays must be at least as long as averagedTemperatureADCs.
            calibratedForceAdcs[i] = temperatureCalibrationData.ApplyCalibration(averagedForceADCs[i], averagedTemperatureADCs[i]);
            System.Diagnostics.Trace.WriteLine($"{nameof(calibratedForceAdcs)}[{i}] = {calibratedForceAdcs[i].ToString(System.Globalization.CultureInfo.InvariantCulture)}");
        }

        // A tolerance of 1e-6 is used instead of exact equality, because the corrected values come
        // from floating-point arithmetic and may differ in the last digits.
        if (!WELRORA.UtilsManaged.Utils.AlmostEquals(calibratedForceAdcs[0], calibratedForceAdcs[1], 0.000001))
        {
            throw new CalibrationException("Applying temperature calibration does result in the same force regardless of the temperature", ApplicationErrors.ErrorInApplyingTemperatureCalibration);
        }
    }
    /// <summary>
    /// The measurements sequence is enumerated several times: once per grouping query and once for
    /// the trace. It must yield the same items each time and contain at least one item, because
    /// element 0 of the averages is read.
    /// </summary>
    internal static void DetermineTempADCandForceADCAverages(IEnumerable<TemperatureMeasurement> measurements, out double[] averagedTemperatureADCs, out double[] normalisedAveragedForceADCs, out double[] averagedForceADCs)
    {
        // Each distinct weightset becomes one slot in the output arrays, so all three arrays have
        // one entry per weightset.
        var weightsets = measurements.Select(static meas => meas.weightset)
            .Distinct()
            .ToArray();
        averagedTemperatureADCs = new double[weightsets.Length];
        averagedForceADCs = new double[weightsets.Length];
        var ix = 0;
        // ReSharper disable once LoopCanBeConvertedToQuery
        foreach (var weightset in weightsets)
        {
            averagedTemperatureADCs[ix] = measurements.Where(meas => meas.weightset == weightset)
                .Select(static meas => meas.temperatureADC)
                .Average();
            averagedForceADCs[ix] = measurements.Where(meas => meas.weightset == weightset)
                .Select(static meas => meas.ADC)
                .Average();
            ix++;
        }
        // Every raw measurement, not just the averages, is written to the trace as a fixed-width
        // table for diagnostics.
        var ixMeas = 0;
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("i|      TemperatureADC|            ForceADC");
        sb.AppendLine("-+--------------------+--------------------");
        // ReSharper disable once LoopCanBeConvertedToQuery
        foreach (var meas in measurements)
        {
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}|{1,20:F10}|{2,20:F10}", ixMeas, meas.temperatureADC, meas.ADC));
            ixMeas++;
        }
        System.Diagnostics.Trace.WriteLine(sb);
        // This is a linear search for the group with the largest averaged temperature ADC. Because
        // of the strict comparison, the first index wins on ties.
        var maxTemperatureADC = averagedTemperatureADCs[0];
        var maxTemperatureADCIx = 0;
        for (var j = 1; j < averagedTemperatureADCs.Length; j++)
        {
            if (maxTemperatureADC < averagedTemperatureADCs[j])
            {
                maxTemperatureADC = averagedTemperatureADCs[j];
                maxTemperatureADCIx = j;
            }
        }

        var forceADCLowestTemperature = averagedForceADCs[maxTemperatureADCIx];
        normalisedAveragedForceADCs = new double[averagedForceADCs.Length];
        // ReSharper disable once LoopCanBeConvertedToQuery
        for (var k = 0; k < normalisedAveragedForceADCs.Length; k++)
        {
            // For example, if the reference force average is 1000 and group k averages 1010, the
            // entry is 1000/1010 ≈ 0.990099. The reference group itself always gets exactly 1.
            normalisedAveragedForceADCs[k] = forceADCLowestTemperature / averagedForceADCs[k];
        }

        {
            var normalisedSb = new System.Text.StringBuilder();
            normalisedSb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "forceADCLowestTemperature: {0}", forceADCLowestTemperature));
            normalisedSb.AppendLine("i|averagedTemperatureADCs| averagedForceADCs|normalisedAveragedForceADCs");
            normalisedSb.AppendLine("-+-----------------------+------------------+---------------------------");
            // ReSharper disable once LoopCanBeConvertedToQuery
            for (var i = 0; i < normalisedAveragedForceADCs.Length; i++)
            {
                normalisedSb.AppendLine(
                    string.Format(
                    System.Globalization.CultureInfo.InvariantCulture, "{0}|{1,23:F10}|{2,17:F10}|{3,27:F10}",
                    i,
                    averagedTemperatureADCs[i], averagedForceADCs[i], normalisedAveragedForceADCs[i]));
            }

            System.Diagnostics.Trace.WriteLine(normalisedSb);
        }
    }
}
