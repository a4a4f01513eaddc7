using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.DynamicCalibrationEvaluator;
using WELRORA.Measurements;
using WELRORA.Methods.Model;
using WELRORA.TALLEVIK.PostMeasurement;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Xunit;

/// <summary>
/// Jobs of the method plug-ins that run without WPF. The methods themselves (BaseMethod and its
/// subclasses), ITester and every IMethod implementation have virtual members with WPF types, so
/// they do not load under Mono: executing a method and evaluating its force trace (MeasurementForce
/// needs an IMethod) cannot be tested here. What is tested is the logic beneath: reading the force
/// gauge, the dynamic calibration data and filter, the post-measurement export and the AOI result.
/// </summary>
public class MethodsTests : IDisposable
{
    private readonly string directory = Path.Combine(Path.GetTempPath(), "WELRORA.Methods.Tests." + Guid.NewGuid().ToString("N"));

    public MethodsTests() => Directory.CreateDirectory(directory);

    public void Dispose() => Directory.Delete(directory, true);

    [Fact]
    public void ForceGaugeReadingsGiveTheComparerInNewton()
    {
        // A Chatillon gauge answers each request with one line in the unit it is set to; the
        // calibration compares the sensor with the average of the readings, in newton.
        var readings = new[] { " 9.807 N", "1.000 kgf", "2.2046lbf" }.Select(line =>
        {
            var reading = new ForceGaugeMeasurements();
            reading.SetMeasurement(line);
            return reading.MeasurementInNewton;
        }).ToList();

        Assert.Equal(SiUnitsBase.NewtonPerKilogramForce, readings.Average(), 3);
        Assert.Throws<FormatException>(() => new ForceGaugeMeasurements().SetMeasurement("OVERLOAD"));
        Assert.Throws<FormatException>(() => new ForceGaugeMeasurements().SetMeasurement("1.5 psi"));
    }

    [Fact]
    public void ForceGaugeReadingLastsFromItsStartToItsReply()
    {
        var start = new DateTime(2024, 1, 1, 12, 0, 0);
        var reading = new ForceGaugeMeasurements { Start = start, End = start.AddMilliseconds(40) };

        Assert.Equal(40, reading.Milliseconds);
    }

    [Fact]
    public void DynamicCalibrationReadsAStoredMeasurementAndCorrectsTheDistanceForDeflection()
    {
        string path = Path.Combine(directory, "measurement.csv");
        using (var writer = new StreamWriter(path))
        {
            ForceGraphData.SaveAsCSV(writer, new[]
            {
                new ForceGraphData { Index = 1, yPos = 0.010, Time = 0.000, Force = 0 },
                new ForceGraphData { Index = 2, yPos = 0.012, Time = 0.001, Force = 100 },
                new ForceGraphData { Index = 3, yPos = 0.012, Time = 0.002, Force = 300 },
            }, new[] { "File,MEAS_00000000000001_000001.xml", "Sample,1" });
        }

        var samples = ForceGraphData.ReadSamplesFromCSV(path, 55);
        var distances = samples.Select(s => new WELRORA.DynamicCalibrationEvaluator.ForceGraphDataExtended(s, samples[0], 1e-5).Distance).ToList();

        Assert.Equal(new[] { 0.0, 0.001, 0.002 }, samples.Select(s => s.Time));
        // Travel 2 mm minus the deflection of 100 N · 1e-5 m/N is 1 mm (in µm); a deflection
        // larger than the travel keeps the travel itself.
        Assert.Equal(new[] { 0.0, 1000.0, 2000.0 }, distances.Select(d => Math.Round(d, 6)));
    }

    [Fact]
    public void MovingAverageLeadsByHalfASampleAndKeepsTheLastSample()
    {
        Assert.Equal(new[] { 3.0, 5.0, 6.0 }, new SimpleMovingAverage2PositiveTimeShift().Apply(new[] { 2.0, 4.0, 6.0 }));
    }

    [Fact]
    public void PostMeasurementExportStartsAtForceExceededAndMarksTheInputPort()
    {
        var samples = Enumerable.Range(0, 40).Select(i => new ForceGraphData { Index = (uint)i, Time = i * 0.001 }).ToList();
        var events = new List<IMeasurementEvent>
        {
            new MeasurementEventForceExceeded(5, 1.0),
            new MeasurementEventGeneralPurposeInput(10, GPIN_port.port_1, true),
            new MeasurementEventGeneralPurposeInput(12, GPIN_port.port_2, true),
            new MeasurementEventGeneralPurposeInput(25, GPIN_port.port_1, false),
        };

        var cut = ForceGraphData.Filter(samples, MeasurementEvent.Filter<MeasurementEventForceExceeded>(events)[0]);
        ForceGraphData.ResetTime(cut);
        var merged = ForceGraphDataWithInputPortEvent.Merge(cut, MeasurementEventGeneralPurposeInput.Filter(events, GPIN_port.port_1), GPIN_port.port_1);

        Assert.Equal(5u, merged[0].ForceGraphData.Index);
        Assert.Equal(0.0, merged[0].ForceGraphData.Time, 9);
        Assert.Equal(Enumerable.Range(5, 35).Select(i => i >= 10 && i < 25), merged.Select(m => m.inputportValue));
    }

    [Fact]
    public void AoiMeasurementIsStoredAndFoundBackThroughItsMefExport()
    {
        var measurement = new MeasurementAOI
        {
            SampleNr = 3, SequenceNr = 1, StartTime = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.Zero),
            Row = 120.5, Col = 80, Width = 40, Height = 20, Area = 800, Angle = 90, PixelSizeX = 2e-6, PixelSizeY = 2e-6,
        };
        measurement.TestResults.Add(new TestResultSingleDouble { TestResultType = TestResultType.Width, Value = 8e-5 });
        measurement.UpdatePercentage(40);
        measurement.UpdatePercentage(42);

        string path = Path.Combine(directory, BaseMeasurement.SuggestFileNameMeasurement(3, 1));
        XmlUtils.XmlWriteWithTypeInfoFile(path, "Measurement", measurement, true);
        var container = new CompositionContainer(new AssemblyCatalog(typeof(MeasurementAOI).Assembly));
        var loaded = (MeasurementAOI)new MefBasedComponentFactory<IMeasurement>(container).ComponentFromCompressedFile(path + ".gz");

        Assert.Equal(42, loaded.TestResults.Single(t => t.TestResultType == TestResultType.Percentage).Value);
        Assert.Equal<BaseMeasurement>(measurement, loaded);
    }
}
