/*
 * Builds a MeasurementForce with samples of two types, a temperature entry, an event and a test
 * result. It saves it compressed with XmlUtils, reads it back with BaseMeasurement.ReadMeasurement
 * and compares the parts. A second test reads an older layout, in which peak force, average force,
 * distance and average temperature were plain elements, and expects them back as test results.
 * MeasurementReader supplies the type lookup that reading needs, and each test instance works in
 * its own temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.Measurements;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using Xunit;

/// <summary>
/// Force measurements saved the way the results database does (XmlUtils with the type, optionally
/// compressed) and read back through BaseMeasurement.ReadMeasurement.
/// </summary>
public class MeasurementTests : IDisposable
{
    /// <summary>
    /// The test's own deserialization support: it creates the measurement of the type written in
    /// the file, as the program's object factory does. Measurements here hold no tester, method,
    /// measurement unit or sensor assembly, so those readers are never reached.
    /// </summary>
    private class MeasurementReader : IXmlDeserializationSupport
    {
        public IMeasurement ReadMeasurement(XmlReader reader)
        {
            // The type name from the file is looked up in the measurements assembly; passing true
            // makes an unknown name throw instead of giving null.
            var type = typeof(MeasurementForce).Assembly.GetType(XmlUtils.ReadTypeName(reader), true);
            // MoveToElement returns the reader to the element if reading the type name left it on
            // an attribute, so ReadXml starts from the element.
            reader.MoveToElement();
            var measurement = (MeasurementForce)Activator.CreateInstance(type);
            // Handing this reader to the measurement lets it read back nested items through the
            // same support interface.
            measurement.SetDeserializationSupportServer(this);
            measurement.ReadXml(reader);
            return measurement;
        }

        public IMethod ReadMethod(XmlReader reader) => throw new NotSupportedException();
        public ITester ReadTester(XmlReader reader) => throw new NotSupportedException();
        public IMeasurementUnit ReadMeasurementUnit(XmlReader reader) => throw new NotSupportedException();
        public ISensorAssembly ReadSensorAssembly(XmlReader reader) => throw new NotSupportedException();
        public IError ReadError(XmlReader reader) => throw new NotSupportedException();
    }

    /// <summary>
    /// A fresh GUID for each test instance keeps runs from sharing or reusing a directory.
    /// </summary>
    private readonly string directory = Path.Combine(Path.GetTempPath(), "WELRORA.Measurements.Tests." + Guid.NewGuid().ToString("N"));

    public MeasurementTests() => Directory.CreateDirectory(directory);

    public void Dispose() => Directory.Delete(directory, true);

    [Fact]
    public void ForceMeasurementSavedCompressedLoadsBackEqual()
    {
        var start = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(2));
        var measurement = new MeasurementForce
        {
            SampleNr = 42, SequenceNr = 7, Remark = "bond 3", StartTime = start, EndTime = start.AddSeconds(1.5),
            SensorTemperature = 23.5, TemperatureCompensationInEffect = true,
            Axes = new List<LinearAxis> { LinearAxis.X, LinearAxis.Z },
            SampleFrequency = 2000,
            StartPosition = new Position(0.01, 0.02, 0.003, 90),
            StartPoint = new Position(0.01, 0.02, 0.003, 0),
            MeasurementSamples = new List<ForceGraphData>
            {
                new ForceGraphData { Index = 1, Time = 0, zPos = 0.003, Force = 0.1, ForceWithoutCorrelationFactor = 0.1 },
                new ForceGraphDataExtended { Index = 2, Time = 0.0005, zPos = 0.0031, Force = 0.25, ForceWithoutCorrelationFactor = 0.25, ZPosCount = 1234, ZPosSin = -5, ZPosCos = 7 },
            },
            TestResults = new List<ITestResult> { new TestResultSingleDouble { TestResultType = TestResultType.ForcePeakValue, Value = 0.25 } },
        };
        measurement.AddTemperatureEntry(new TemperatureEntry { SampleIndex = 2, TemperatureInADCounts = 812, TemperatureInCelsius = 23.5 });
        measurement.AddMeasurementEvent(new MeasurementEvent(1, MeasurementEventType.TestStart, "test started"));

        // The file name is built from sample number 42 and sequence number 7.
        string path = Path.Combine(directory, BaseMeasurement.SuggestFileNameMeasurement(42, 7));
        // Passing true compresses the output, which is written as the path plus .gz, as the next
        // assertion checks.
        XmlUtils.XmlWriteWithTypeInfoFile(path, "Measurement", measurement, true);

        Assert.True(File.Exists(path + ".gz"));
        // ReadMeasurement is given the path without .gz and still finds the compressed file.
        var loaded = (MeasurementForce)BaseMeasurement.ReadMeasurement(path, new MeasurementReader());
        // The second sample must come back as ForceGraphDataExtended with its extra fields, so the
        // saved type of each sample has to be kept.
        Assert.IsType<ForceGraphDataExtended>(loaded.MeasurementSamples[1]);
        Assert.Equal(1234, ((ForceGraphDataExtended)loaded.MeasurementSamples[1]).ZPosCount);
        Assert.Equal(MeasurementEventType.TestStart, loaded.MeasurementEvents.Single().MeasurementEventType);
        // The type argument BaseMeasurement makes xUnit compare through the base type's equality.
        // The lists and StartPoint are then checked separately.
        Assert.Equal<BaseMeasurement>(measurement, loaded);
        Assert.Equal(measurement.Axes, loaded.Axes);
        Assert.Equal(measurement.MeasurementSamples, loaded.MeasurementSamples);
        Assert.Equal(measurement.TemperatureEntries, loaded.TemperatureEntries);
        Assert.Equal(measurement.StartPoint, loaded.StartPoint);
        // TestResultSingleDouble (160) compares by value only through IEquatable, not Equals(object).
        Assert.Equal(measurement.TestResults.Select(r => (r.TestResultType, r.Value)), loaded.TestResults.Select(r => (r.TestResultType, r.Value)));
    }

    [Fact]
    public void OldMeasurementFilesGiveTheirValuesAsTestResults()
    {
        string path = Path.Combine(directory, "old.xml");
        File.WriteAllText(path,
            "<Measurement type=\"WELRORA.Measurements.MeasurementForce\"><SampleNr>3</SampleNr>" +
            "<PeakForce>1.5</PeakForce><AvgForce>0.75</AvgForce><Distance>0.001</Distance><AvgTempADC>812</AvgTempADC></Measurement>");

        var loaded = (MeasurementForce)BaseMeasurement.ReadMeasurement(path, new MeasurementReader());

        Assert.Equal(3, loaded.SampleNr);
        // The old elements map in order to ForcePeakValue 1.5, ForceAvgValue 0.75, Distance 0.001
        // and ADCAvgTempValue 812, the ADC count read as a double.
        Assert.Equal(new[] { (TestResultType.ForcePeakValue, 1.5), (TestResultType.ForceAvgValue, 0.75), (TestResultType.Distance, 0.001), (TestResultType.ADCAvgTempValue, 812.0) },
            loaded.TestResults.Select(r => (r.TestResultType, r.Value)));
    }
}
