/*
 * Runs a timed wait on the tester while logging force-sensor temperature. It records a start
 * event, then roughly every 0.1 s reports progress, reads the temperature and adds an entry to the
 * measurement, until measurementtime seconds have passed. It then cancels the given token source,
 * so any loop watching that token ends. Finally it records a resumed event and asks the
 * measurement to average the temperature ADC from the first to the last sample index read.
 */
using System;
using System.Globalization;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Methods.Services
{
    public class ForceOutputService
    {
        public void TesterCalibrationMeasurements(IMeasurement measurement, ITester tester, double measurementtime, CancellationTokenSource cancelationtokensource)
        {
            var startTime = DateTime.Now;
            TimeSpan ts;

            uint measstart = 0;
            uint measend = 0;

            int i = 0;

            measurement.AddMeasurementEvent(new MeasurementEvent()
            {
                MeasurementEventType = MeasurementEventType.MeasurementProcessStarted,
                SampleIndex = tester.GetCurrentIndex()
            });
            do
            {
                ts = DateTime.Now - startTime;
                // Example: 2.5 s into a 10 s run gives 25 %. The elapsed time is taken before the
                // end check, so the last pass reports 100 % or slightly more.
                var measurementProgressPercentage = (int)Math.Round(100 * ts.TotalSeconds / measurementtime);

                Utils.ReportProgress(new System.ComponentModel.ProgressChangedEventArgs(measurementProgressPercentage, String.Format(CultureInfo.InvariantCulture, "Wait until measurement is stable ... ({0,3} %)", measurementProgressPercentage)));
                try
                {
                    double temp;
                    ushort tempadcounts;
                    uint indexADC;

                    temp = tester.GetTemperatureOfForceSensor(out tempadcounts, out indexADC);
                    measurement.AddTemperatureEntry(new TemperatureEntry()
                    {
                        SampleIndex = indexADC,
                        Time = DateTime.Now,
                        TemperatureInCelsius = temp,
                        TemperatureInADCounts = tempadcounts,
                    });
                    // i counts only successful readings, so measstart is the index of the first
                    // reading that succeeded. If none succeed, both indices stay 0.
                    if (i == 0)
                    {
                        measstart = indexADC;
                    }
                    measend = indexADC;
                    i++;
                }
                catch (BogusTemperatureMeasurementException ex)
                {
                    // A bogus reading is reported and skipped, and the loop keeps timing.
                    Utils.HandleExpectedException(ex);
                }

                Thread.Sleep(TimeSpan.FromSeconds(0.1));

            } while (ts.TotalSeconds < measurementtime);

            cancelationtokensource?.Cancel();
            // After this event, the measurement is cast to IMeasurementRequiringBondTester. The
            // cast throws InvalidCastException if the object does not implement it.
            measurement.AddMeasurementEvent(new MeasurementEvent()
            {
                MeasurementEventType = MeasurementEventType.MeasurementProcessResumed,
                SampleIndex = tester.GetCurrentIndex()
            });

            ((IMeasurementRequiringBondTester)measurement).SetSensorTemperatureADCWithAverageTemperatureADCFromTo(measstart, measend);
        }
    }
}
