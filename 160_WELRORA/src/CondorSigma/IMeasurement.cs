/*
 * Describes one recorded measurement on top of the bond-tester measurement contract. It carries
 * timing, labels, sequence and sample numbers, the user, results, events, an exception and start
 * and end positions. It also offers calls to add events and temperature entries, to calculate or
 * recalculate results, to evaluate them and to save a CSV file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// InheritedExport makes every class that implements this interface a MEF export under the
    /// IMeasurement contract, without needing its own export attribute.
    /// </summary>
    [InheritedExport(typeof(IMeasurement))]
    public interface IMeasurement : IMeasurementRequiringBondTester
    {
        DateTimeOffset StartTime { get; }
        DateTimeOffset EndTime { get; set; }
        double TestTimeInSeconds { get; }
        string Remark { get; set; }
        string AutomationDesignation { get; set; }
        long ResultcodeIndex { get; set; }
        int SequenceNr { get; set; }
        int SampleNr { get; set; }
        User User { get; set; }
        List<ITestResult> TestResults { get; }
        List<IMeasurementEvent> MeasurementEvents { get; }
        Exception Ex { get; set; }
        Position StartPoint { get; set; }
        Position EndPoint { get; set; }

        void AddMeasurementEvent(IMeasurementEvent measurementEvent);
        void AddTemperatureEntry(TemperatureEntry temperatureEntry);
        void Calculate(bool recalculate = false);
        void Evaluate(IEvaluator evaluator);
        void SaveAsCSV(string pathName);
    }
}
