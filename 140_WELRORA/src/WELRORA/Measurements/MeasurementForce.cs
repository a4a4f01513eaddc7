/*
 * Holds one force test: its axes, the force and position samples with their sample frequency,
 * temperature readings, a DSP filter and the computed test results. FinishMeasurement takes the
 * samples, events and sample frequency from the tester and empties the tester's buffer. Calculate
 * then turns the samples into results and rebuilds TestResults. AddTensileStrengthValue and
 * AddTorqueValue read the ForcePeakValue that Calculate wrote, so they only give a result after it
 * has run. The same data can be written and read back as XML, read from two older CSV layouts, or
 * written as CSV with a metadata block. DetermineAreaToCalculate picks the sample index range that
 * both Calculate and FindTestPosition work on.
 */
using System;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;

using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.Shapes;

namespace WELRORA.Measurements
{
    /// <summary>
    /// A force measurement that implements several measurement interfaces. Most interface members
    /// near the end are explicit implementations that forward to members inherited from
    /// BaseMeasurement. Equality compares values, including every list member.
    /// </summary>
    public class MeasurementForce : BaseMeasurement, IMeasurement, IMeasurementRequiringBondTester, IBasicMeasurement, IXmlSerializable, IClient4IXmlDeserializationSupport, IEquatable<MeasurementForce>
    {
        /// <summary>
        /// The axes that take part in the distance calculations in Calculate. For peel methods
        /// Calculate drops Z from this list in its main loop, while the energy-to-peak loop
        /// measures distance without an axis list.
        /// </summary>
        public List<LinearAxis> Axes { get; set; }
        /// <summary>
        /// The samples are set by FinishMeasurement (the tester's list itself), by ReadXml or by
        /// the CSV readers. Calculate writes Time and Force back into these same sample objects.
        /// </summary>
        public List<ForceGraphData> MeasurementSamples { get; set; }
        /// <summary>
        /// Samples per second. Calculate rebuilds the sample times from this value only when it is
        /// greater than zero, and it is written to XML with round-trip formatting.
        /// </summary>
        public double SampleFrequency;
        /// <summary>
        /// Stays null until AddTemperatureEntry or a TemperatureEntries XML element creates it.
        /// Null leaves the temperature block out of the CSV metadata and the XML.
        /// </summary>
        public List<CondorSigma.TemperatureEntry> TemperatureEntries;

        private IDspFilter _filter;

        /// <summary>
        /// The setter assigns only when the new filter is a different reference and has no other
        /// effect. The filter is stored, compared and serialized, but Calculate does not apply it
        /// to the samples.
        /// </summary>
        public IDspFilter Filter
        {
            get { return _filter; }

            set
            {
                if (_filter != value)
                {
                    _filter = value;
                }
            }
        }

        /// <summary>
        /// Calculate rebuilds this list on each full run. AddTensileStrengthValue, AddTorqueValue
        /// and AddCustomValue add or replace single entries in it.
        /// </summary>
        public List<ITestResult> TestResults { get; set; }

        public Exception Ex { get; set; }

        /// <summary>
        /// The start and end points are only serialized and compared here.
        /// </summary>
        public Position StartPoint { get; set; }
        public Position EndPoint { get; set; }

        /// <summary>
        /// CTor required by xml serialization
        /// </summary>
        public MeasurementForce()
        {}

        /// <summary>
        /// The constructor used while a test runs. Samples and the sample frequency stay unset
        /// until FinishMeasurement copies them from the tester, and TestResults starts empty so the
        /// Add* helpers can append to it.
        /// </summary>
        public MeasurementForce(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
        {
            Tester = tester;
            Method = method;
            Axes = axes;
            StartTime = startdatetime;
            TestResults = new List<ITestResult>();
        }

        /// <summary>
        /// Builds the CSV metadata lines, each as "name,value", after the base class's own lines.
        /// Invariant culture keeps a '.' decimal point, so a value never brings its own comma into
        /// the comma-separated layout. Lines for test speed, test distance, touchdown and shear
        /// height appear only when the method implements the matching interface. Empty strings
        /// become blank lines that split the blocks.
        /// </summary>
        protected List<string> GetMetadata()
        {
            List<string> dump = base.GetMetadata();

            dump.Add(string.Format(CultureInfo.InvariantCulture, "Sample frequency,{0}", SampleFrequency));

            IMethodHasTestSpeed hasTestSpeedMethod = Method as IMethodHasTestSpeed;
            if (hasTestSpeedMethod != null)
            {
                dump.Add(string.Format(CultureInfo.InvariantCulture, "Test speed,{0}", hasTestSpeedMethod.TestSpeed));
            }

            dump.Add(string.Empty);

            if (TemperatureEntries != null)
            {
                dump.Add(string.Empty);
                // The column header row is taken from the first entry, and then each entry is
                // written as one comma-joined row under it.
                dump.Add(string.Join(",", TemperatureEntries[0].GetHeaders()));

                foreach (TemperatureEntry me in TemperatureEntries)
                    dump.Add(string.Join(",", me.GetArrayOfStrings()));
            }

            // add status:

            dump.Add(string.Empty);
            dump.Add(string.Format(CultureInfo.InvariantCulture, "Correlation factor,{0}", Method.ForceCorrelation));
            dump.Add(string.Format(CultureInfo.InvariantCulture, "Destructive,{0}", Method.Destructive));

            // A force limit only matters for a non-destructive test, so it is written only when
            // Destructive is false.
            if (Method.Destructive == false)
                dump.Add(string.Format(CultureInfo.InvariantCulture, "Force limit,{0}", Method.LimitForce));

            IMethodHasTestDistance hasTestDistance = Method as IMethodHasTestDistance;
            if (hasTestDistance != null)
            {
                dump.Add(string.Format(CultureInfo.InvariantCulture, "Test distance,{0}", hasTestDistance.TestDistance));
            }

            IMethodTouchdown hasTouchdown = Method as IMethodTouchdown;
            if (hasTouchdown != null)
            {
                dump.Add(string.Format(CultureInfo.InvariantCulture, "Touchdown,{0}", hasTouchdown.EnableTouchdown));

                // The three touchdown parameters are written only when touchdown is enabled.
                // Otherwise only the "Touchdown,False" line appears.
                if (hasTouchdown.EnableTouchdown)
                {
                    dump.Add(string.Format(CultureInfo.InvariantCulture, "Touchdown distance,{0}", hasTouchdown.TouchdownParameters.MaxDistanceFindSurface));
                    dump.Add(string.Format(CultureInfo.InvariantCulture, "Touchdown force,{0}", hasTouchdown.TouchdownParameters.LandingForce));
                    dump.Add(string.Format(CultureInfo.InvariantCulture, "Touchdown speed,{0}", hasTouchdown.TouchdownParameters.LandingSpeed));
                }
            }

            IMethodShear hasShear = Method as IMethodShear;
            if (hasShear != null)
            {
                dump.Add(string.Format(CultureInfo.InvariantCulture, "Shear height,{0}", hasShear.ShearHeight));
            }

            dump.Add(string.Empty);
            return dump;
        }

        /// <summary>
        /// Writes the metadata lines first and then hands them, together with the samples, to
        /// ForceGraphData.SaveAsCSV, which produces the whole text.
        /// </summary>
        public override void SaveAsCSV(TextWriter tw)
        {
            var metadata = GetMetadata();
            ForceGraphData.SaveAsCSV(tw, MeasurementSamples, metadata);
        }
        
        /// <summary>
        /// reads the standard .ptag file format of Welrora.
        /// NOTE this function reads a file with a format that is marked as DEPRECATED in method SavePartialResultToFile()
        /// </summary>
        /// <param name="pathName">input path name</param>
        /// <returns></returns>
        public static MeasurementForce ReadFromCSVAsUsedForCreepCorrectionAnalysisBefore20150727(string pathName, char separationCharacter = ',')
        {
            // Reads header lines until the column header row. Each line before that row goes to
            // ParseLineFromHeader, and the rest of the stream is then parsed as samples.
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("ReadFromCSVAsUsedForCreepCorrectionAnalysisBefore20150727"), pathName));

            // Set only when the column header includes a time column. It tells ReadSamples how
            // many columns each sample row has.
            bool hasTimeLine = false;
            // With separator ';', a line "Sample frequency;1000" becomes "Sample frequency,1000"
            // before it is matched or parsed.
            var convertCommaToSeparator = separationCharacter != ',';

            var m = new MeasurementForce();

            using (var sr = new StreamReader(pathName, System.Text.Encoding.UTF8))
            {
                var line = string.Empty;
                while ((line = sr.ReadLine()) != null)
                {
                    if (convertCommaToSeparator)
                    {
                        // Other separators are turned into commas before matching. The column
                        // header is matched on lower-case text; header lines keep their case.
                        line = line.Replace(separationCharacter, ',');
                    }

                    // The column header must match exactly after lower-casing. Any extra column or
                    // space makes the line count as a header line and sends it to
                    // ParseLineFromHeader. If no match is found, the loop reads to the end of the
                    // file before ReadSamples is called.
                    if (line.ToLower() == "index,x,y,z,,time,force")
                    {
                        hasTimeLine = true;
                        break;
                    }
                    else if (line.ToLower() == "index,x,y,z,force")
                    {
                        break;
                    }
                    else
                    {
                        m.ParseLineFromHeader(line);
                    }
                }

                // At this point the reader is just past the column header row. The separator is
                // passed on because the sample rows below were not converted to commas.
                m.MeasurementSamples = ForceGraphData.ReadSamples(sr, hasTimeLine, separationCharacter);
            }

            return m;
        }

        /// <summary>
        /// NOTE this function reads a file with a format that is marked as DEPRECATED in method SavePartialResultToFile()
        /// </summary>
        /// <param name="pathName"></param>
        /// <returns></returns>
        public static MeasurementForce ReadFromCSVAsUsedForCreepCorrectionAnalysis(string pathName)
        {
            // Reads only samples. The first non-empty line is taken as the column header, and
            // everything after it goes to ReadSamples. The result carries no Method, sensor or
            // sample frequency, so Calculate returns at once on it.
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("ReadFromCSVAsUsedForCreepCorrectionAnalysis"), pathName));

            using (var reader = new StreamReader(pathName, System.Text.Encoding.UTF8))
            {
                var hasTimeLine = false;
                var line = string.Empty;
                
                // Stays ',' unless the header line holds a tab. The sample rows are then read as
                // tab-separated too.
                char sep = ',';

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        // A single tab anywhere in the header switches the whole file to tab
                        // parsing. The header is converted to commas so that ",time" can be found.
                        if (line.Contains("\t"))
                        {
                            sep = '\t';
                            line = line.Replace(sep, ',');
                        }

                        line = line.ToLower();

                        // Both branches stop the scan, so the first non-empty line is always the
                        // header. Its only effect is to decide whether a time column is present.
                        if (line.Contains(",time") == false)
                        {
                            break;
                        }
                        else
                        {
                            hasTimeLine = true;
                            break;
                        }
                    }
                }

                var graphSamples = ForceGraphData.ReadSamples(reader, hasTimeLine, sep);
                return new MeasurementForce { MeasurementSamples = graphSamples };
            }
        }

        /// <summary>
        /// NOTE this function reads a file with a format that is marked as DEPRECATED in method SavePartialResultToFile()
        /// </summary>
        /// <param name="line"></param>
        private void ParseLineFromHeader(string line)
        {
            // Splits on commas and switches on the first field. For "Sensor,12345,Probe" the
            // serial number is "12345" and the name is "Probe". "File" and empty keys are dropped
            // silently, and any other key is traced as skipped.
            var tt = line.Split(',');
            switch(tt[0])
            {
                case "File":
                    break;
                case "":
                    break;
                case "Time":
                    // Parsed with the current culture, unlike the numbers below, which use
                    // invariant culture. The DateTime result is converted implicitly to the
                    // DateTimeOffset StartTime.
                    StartTime = DateTime.Parse(tt[1]);
                    break;
                case "Sensor temperature":
                    SensorTemperature = double.Parse(tt[1], CultureInfo.InvariantCulture);
                    break;
                case "Sensor":
                    // Replaces any existing sensor assembly with a minimal one that holds only the
                    // serial number and the name.
                    SensorAssembly = new SimplestSensorAssembly { Sensor = new SimplestSensor { SerialNumber = tt[1], Name = tt[2] } };
                    break;
                case "TemperatureCompensationInEffect":
                    TemperatureCompensationInEffect = bool.Parse(tt[1]);
                    break;
                case "Sample frequency":
                    SampleFrequency = double.Parse(tt[1], CultureInfo.InvariantCulture);
                    break;
                default:
                    System.Diagnostics.Trace.WriteLine(string.Format("Skipping line '{0}'", line));

                    break;
            }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it changes this measurement's
        /// samples.
        /// </summary>
        public override List<ForceGraphData> GetMeasurementSamples()
        {
            return MeasurementSamples;
        }

        /// <summary>
        /// The test results stored with the measurement have the '.ForceCorrelation' already applied.
        /// The measured raw forces, however, s_MotionController_status.forceand s_MotionController_status.force3have not been corrected using '.ForceCorrelation'
        /// </summary>
        /// <returns>usually 1.0</returns>
        private double GetCorrelationFactor()
        {
            // Returns 1 when there is no assembly or no sensor. Calculate then leaves the stored
            // forces as they are.
            if (SensorAssembly != null)
            {
                var sensor = SensorAssembly.Sensor;
                if (sensor != null)
                    return sensor.CorrelationFactor;
            }

            return 1;
        }

        /// <summary>
        /// Gives an inclusive range of sample Index values, not of list positions. Callers first
        /// check that MeasurementSamples is non-empty, because Max and Min need at least one
        /// element.
        /// </summary>
        private void DetermineAreaToCalculate(out uint sampleIndexStart, out uint sampleIndexEnd)
        {
            if (MeasurementEvents == null)
            {
                sampleIndexStart = 1; // NOTE this should work, because Sigma sets the index of the last record at '0xffffffff'
                // Without events the end comes from the list count. With 500 samples it is 499,
                // and it is compared against Index values, not positions.
                sampleIndexEnd = (uint)(MeasurementSamples.Count - 1);
            }
            else
            {

                // Needed to clamp an event range that reaches past the recorded samples.
                var lastIndex = MeasurementSamples.Max(s => s.Index);
                var firstIndex = MeasurementSamples.Min(s => s.Index);

                uint eventIndexStart;
                uint eventIndexEnd;

                // MeasurementSamples and MeasurementEvents do not correspond!
                if (Find(MeasurementEvents, MeasurementEventType.OLCStart, MeasurementEventType.OLCEnd, 
                    out eventIndexStart, out eventIndexEnd))
                {
                    //MeasurementEvents define which data should be used
                    sampleIndexStart = eventIndexStart;
                    sampleIndexEnd = eventIndexEnd;

                    //CreepCompensation define by Events might exceed start or end of Measurement Data
                    sampleIndexStart = Math.Max(sampleIndexStart, firstIndex);
                    // Example: OLC events at 100..900 with samples indexed 150..800 give a range
                    // of 150..800.
                    sampleIndexEnd = Math.Min(sampleIndexEnd, lastIndex);
                }
                else
                {
                    // Take whole measurement
                    sampleIndexStart = 1;  // NOTE this should work, because Sigma sets the index of the last record at '0xffffffff'
                    // Without a matching start and end event pair, the range runs from 1 to the
                    // highest index found.
                    sampleIndexEnd = lastIndex;
                }
            }
        }

        /// <summary>
        /// computes distance - D * force
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="force"></param>
        /// <param name="deflectionfactor"></param>
        /// <returns></returns>
        double CalculateDeflectionDistance(double distance, double force, double deflectionfactor)
        {
            // Minus, because deflection has an effect opposite to to the distance.
            var corr = distance - deflectionfactor * force;

            // Subtracts the sensor's own deflection (factor times force) from the travel and
            // clamps negative results to zero. With distance 0.010, factor 0.001 and force 5, the
            // result is 0.005. With force 20 it would be -0.010, so 0.0 is returned. A NaN fails
            // the test "< 0" and is passed through.
            if (!(corr < 0))
                return corr;
            else
                return 0.0;
        }

        /// <summary>
        /// Derives all force results from the samples and rebuilds TestResults. It returns early,
        /// leaving results untouched, when there is no method, the method is an AOI method, it
        /// creates no force graph, or there are no samples. The recalculate flag only decides
        /// whether the pull loop height is reported.
        /// </summary>
        public void Calculate(bool recalculate = false)
        {
            Utils45.LogFunctionCall(this);

            var method = Method;

            if (method == null)
            {
                return;
            }

            if (method as IMethodAOI != null)
            {
                return;
            }

            if (method.CreateForceGraph == false)
            {
                return;
            }

            if (MeasurementSamples == null)
            {
                return;
            }


            if (MeasurementSamples.Count == 0)
            {
                return;
            }

            Trace.WriteLine(string.Format("# samples                   = {0} [samples]", MeasurementSamples.Count));
            // The timespan is only traced. The sample times below come from the sample indices and
            // the frequency, not from the clock.
            var timespan = EndTime - StartTime;
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "timespan                    = {0,7:F1} [s]  (endTime - startTime)", timespan.TotalSeconds));
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "sample frequency            = {0,7:F1} [Hz] (as confirmed by Sigma)", SampleFrequency));

            if (SampleFrequency > 0)
            {
                var firstSample = MeasurementSamples[0];
                var firstSampleIndex = firstSample.Index;
                // Times are relative to the first sample's Index, so gaps in the index keep their
                // real spacing. At 1000 Hz with a first index of 1, a sample with index 251 gets
                // 0.25 s. Because the times are rebuilt each run, repeated calls give the same
                // times.
                firstSample.Time = 0;

                for (var i = 1; i < MeasurementSamples.Count; i++)    // Re-calculate the time for all samples.
                {
                    var sample = MeasurementSamples[i];

                    sample.Time = (sample.Index - firstSampleIndex) / SampleFrequency;
                }
            }

            var forceCorrelation = GetCorrelationFactor();
            // Force is rebuilt from the stored uncorrected value rather than multiplied in place,
            // so running Calculate again does not apply the factor twice. A factor of 1.02 turns
            // 10 N into 10.2 N.
            if (forceCorrelation != 1)
            {
                // correct all forces with this factor though i fear that the value of 'xcorr' will induce errors in the calculation of the distance!
                for (var i = 0; i < MeasurementSamples.Count; i++)
                {
                    var forceSample = MeasurementSamples[i];
                    forceSample.Force = forceCorrelation * forceSample.ForceWithoutCorrelationFactor;
                }
            }

            // Sentinel starting values. If no sample passes validation, the checks after the loop
            // turn them into 0.
            var minForce = Double.MaxValue;
            var maxForce = Double.MinValue;
            // Without slope parameters this stays at MinValue, so the first valid sample with any
            // finite force is taken as touchdown.
            var touchdownForce = Double.MinValue;
            var decreaseSlope = 0.0;
            var maxIndex = 0;
            var touchdownIndex = 0;

            // The method's null value is subtracted from every force, both in the main loop and in
            // the energy-to-peak loop.
            var nullforce = 0.0;
            if ((Method != null) && Method.NullValue.HasValue)
                nullforce = (double)Method.NullValue;

            // The first sample of the whole list, not of the filtered range, sets positionPrev.
            // Every absolute distance below, including those for the slope, is measured from it.
            var graphData = MeasurementSamples.FirstOrDefault();

            // For a negative test direction the forces are flipped, so the largest pull or push
            // comes out as the positive maximum.
            var sign = 1.0;
            if ((method != null) && ( ! method.HasPositiveTestDirection()))
                sign = -1;

            double deviation = 0;
            double sum = 0;
            double sumSquare = 0;

            double deflectionfactor = 0;

            if (SensorAssembly != null && SensorAssembly != null)
            {
                ISensor sensor = SensorAssembly.Sensor;
                if (sensor != null)
                    deflectionfactor = sensor.DeflectionConstant;
            }

            var count = 0;

            var positionPrev = new Position { x = graphData.xPos, y = graphData.yPos, z = graphData.zPos };
            var positionStart = new Position(positionPrev);
            double forced = 0;


            // When set, the graph settings reject samples through ValidateValue. Rejected samples
            // are skipped in both loops and add nothing to sums, extremes or peaks.
            var graphSettings = (method != null) ? ((IMethodRequiringBondTester)method).MeasurementGraphSettings : null;

            // Peaks
            bool isSearchingPeaksAllowed = false;
            bool isSearchingTroughsAllowed = false;
            bool isSearchingForPeak = false;
            bool isSearchingForTrough = false;
            bool isTouchdownFound = false;
            // Half of the double range is used so that the starting values of currentPeak and
            // currentTrough, built from these thresholds, cannot overflow when no peak finder is
            // set.
            double maxPeakThreshold = double.MaxValue / 2;
            double minPeakThreshold = double.MinValue / 2;
            int countPeak = 0;
            int countTrough = 0;
            int maxNrPeaks = 0;
            int maxNrTroughs = 0;
            int indexPeak = 0;
            var peaks = new List<double>();
            var troughs = new List<double>();
            var axes = new List<LinearAxis>();

            // Peel methods measure travel without the Z axis. Every other method uses the
            // measurement's own axis list.
            if (Method as IMethodPeel != null)
            {
                foreach (var axis in this.Axes)
                {
                    if (axis != LinearAxis.Z)
                        axes.Add(axis);
                }
            }
            else
                axes = this.Axes;
            

            var methodWithPeakFinder = method as IMethodWithPeakFinder;
            if (methodWithPeakFinder != null)
            {
                var peakFinder = methodWithPeakFinder.PeakFinder;
                if (peakFinder != null)
                {
                    // Peak search is switched on only with a positive count and a finite
                    // threshold. The count caps how many peaks are recorded, not how many are
                    // detected.
                    if (peakFinder.MaxNrPeaks > 0 && peakFinder.MaxPeakThreshold < Double.MaxValue)
                    {
                        isSearchingPeaksAllowed = true;
                        maxNrPeaks = peakFinder.MaxNrPeaks;
                        maxPeakThreshold = peakFinder.MaxPeakThreshold;
                    }

                    if (peakFinder.MinNrPeaks > 0 && peakFinder.MinPeakThreshold > Double.MinValue)
                    {
                        isSearchingTroughsAllowed = true;
                        // MinNrPeaks is the cap on recorded troughs, and MinPeakThreshold is the
                        // rise needed to close a trough.
                        maxNrTroughs = peakFinder.MinNrPeaks;
                        minPeakThreshold = peakFinder.MinPeakThreshold;
                    }
                }
            }

            var withSlope = method as IMethodWithSlopeParameters;
            // When the slope is measured, its start force is the threshold that marks touchdown.
            if ((withSlope != null) && withSlope.MeasureSlope)
            {
                var slopeParameters = withSlope.SlopeParameters;
                if (slopeParameters != null)
                    touchdownForce = slopeParameters.StartForce;
            }

            // Events from an earlier run of Calculate are removed, so running it again does not
            // duplicate peak and trough events.
            if (MeasurementEvents != null)
            {
                // delete previous peaks and troughs
                MeasurementEvents.RemoveAll(e => e.MeasurementEventType == MeasurementEventType.PeakfinderPeak);
                MeasurementEvents.RemoveAll(e => e.MeasurementEventType == MeasurementEventType.PeakfinderTrough);
            }

            double currentPeak = Double.MinValue + maxPeakThreshold;    // Cover the entire range of doubles to prevent unnecessary overflows.
            double currentTrough = Double.MaxValue - minPeakThreshold;
            // The reference level that a new peak must rise above, or a new trough fall below, by
            // its threshold. It is set to the first valid force and then to each completed peak or
            // trough.
            double currentMaximum = nullforce;
            double force = nullforce;

            var formatter = new AccurateFormatterForceToUserPreference();

            uint sampleIndexStart;
            uint sampleIndexEnd;
            DetermineAreaToCalculate(out sampleIndexStart, out sampleIndexEnd);


            // Keeps samples whose Index lies inclusively in the chosen range. From here on, i,
            // maxIndex, touchdownIndex and indexPeak are positions in this filtered list.
            var filteredMeasurementSamples = MeasurementSamples.FindAll(m => m.Index >= sampleIndexStart && m.Index <= sampleIndexEnd);
            var n = filteredMeasurementSamples.Count;

            int counter = 0;
            for (var i = 0; i < n; i++)
            {
                graphData = filteredMeasurementSamples[i];
                // With sign -1, a raw force of -3.5 and a null value of 0.2, the force is 3.5 -
                // 0.2 = 3.3.
                force = sign * graphData.Force - nullforce;

                var position = new Position { x = graphData.xPos, y = graphData.yPos, z = graphData.zPos };
                // The travel from the first sample, corrected for deflection. In the main loop it
                // is used only to validate the sample.
                double distance = CalculateDeflectionDistance(Position.Distance(positionPrev, position, axes), force, deflectionfactor);

                double time = graphData.Time;

                if (graphSettings != null)
                    if (!graphSettings.ValidateValue(force, distance, time))
                        continue;               // Validate values outside a filter set in the IMethodPeel, am IMethodPolyImide or am IMethodWire.

                // Found a valid sample (index and time).
                counter++;

                // counter counts only valid samples. The first valid force becomes the starting
                // baseline for peak and trough detection.
                if (1 == counter)
                    currentMaximum = force;

                // The size of the step since the previous valid sample, with the step's change in
                // force times the deflection factor removed. A step of 0.002 at a force of 1.5
                // adds 0.003 to the energy total (deviation).
                var d = Math.Abs(CalculateDeflectionDistance(Position.Distance(positionStart, position, axes), force - forced, deflectionfactor));
                positionStart = new Position(position);

                /* force is either a peakforce, or a forcetrough.
                 * 
                 * Since the forces are in [N], from [-1N .. 1N] to [-100k N .. 100 kN], 
                 * the sensibility deals with the maxPeakThreshold and minPeakThreshold also in N...
                 */

                sum += force;
                // The running sum and sum of squares give the mean and sample standard deviation
                // after the loop, without a second pass.
                sumSquare += force * force;
                deviation += d * force;

                // Because of "<=", the last of several equal maxima is the one whose position is
                // kept.
                if (maxForce <= force)
                {
                    maxForce = force;
                    maxIndex = i;
                }

                // The first valid sample above the touchdown force is kept as the touchdown point
                // and never replaced.
                if ((touchdownForce < force) && !isTouchdownFound)
                {
                    touchdownIndex = i;
                    isTouchdownFound = true;
                }

                // Keep track of the minimal force in the data set.
                if (minForce > force)
                    minForce = force;

                #region analog peak and trough finding
                if (isSearchingPeaksAllowed || isSearchingTroughsAllowed)
                {
                    // A peak is open. It follows new highs, and it closes once the force falls a
                    // full threshold below the high. Threshold 0.5 and baseline 1.0: a rising 1.6
                    // opens a peak, the peak climbs to 3.0, and a drop to 2.4 (below 2.5) records
                    // 3.0 and moves the baseline to 3.0.
                    if (isSearchingForPeak)
                    {
                        if (force > currentPeak)
                        {
                            indexPeak = i;
                            currentPeak = force;
                        }
                        else if (force < currentPeak - maxPeakThreshold)
                        {
                            if (countPeak < maxNrPeaks)
                            {
                                countPeak++;
                                peaks.Add(currentPeak);
                                // The event's SampleIndex is the sample's own Index, not its
                                // position in the filtered list, so it matches the indices used in
                                // MeasurementEvents.
                                Trace.WriteLine(string.Format("Max peak found : {0} {1} at index {2}", formatter.Convert(currentPeak, typeof(string), null, CultureInfo.InvariantCulture), UnitForcePreset.UnitInBrackets, indexPeak));
                                var e = filteredMeasurementSamples[indexPeak];
                                if (e != null)
                                {
                                    AddMeasurementEvent(new MeasurementEvent
                                    {
                                        MeasurementEventType = MeasurementEventType.PeakfinderPeak,
                                        Description = "Peak found",
                                        SampleIndex = e.Index,
                                    });
                                }
                            }

                            // The state resets even after the peak cap is reached. Detection goes
                            // on, and only the recording stops.
                            currentMaximum = currentPeak;
                            isSearchingForPeak = false;
                        }
                    }
                    else
                    {
                        // A peak opens only on a rising step (forced holds the previous valid
                        // force) that also clears the baseline by the threshold.
                        if (force > forced && force > currentMaximum + maxPeakThreshold)
                        {
                            currentPeak = force;
                            isSearchingForPeak = true;
                        }
                    }

                    // The mirror of peak tracking. A trough opens on a falling step that is a
                    // threshold below the baseline, follows new lows, and closes when the force
                    // rises a threshold above the low.
                    if (isSearchingForTrough)
                    {
                        if (force < currentTrough)
                        {
                            indexPeak = i;
                            currentTrough = force;
                        }
                        else if (force > currentTrough + minPeakThreshold)
                        {
                            if (countTrough < maxNrTroughs)
                            {
                                countTrough++;
                                troughs.Add(currentTrough);
                                Trace.WriteLine(string.Format("Min peak found : {0} {1} at index {2}", formatter.Convert(currentTrough, typeof(string), null, CultureInfo.InvariantCulture), UnitForcePreset.UnitInBrackets, indexPeak));
                                var e = filteredMeasurementSamples[indexPeak];
                                if (e != null)
                                {
                                    AddMeasurementEvent(new MeasurementEvent
                                    {
                                        MeasurementEventType = MeasurementEventType.PeakfinderTrough,
                                        Description = "Trough found",
                                        SampleIndex = e.Index,
                                    });
                                }
                            }

                            // Peaks and troughs share one baseline, so after a trough the next
                            // peak is measured from that trough's level.
                            currentMaximum = currentTrough;
                            isSearchingForTrough = false;
                        }
                    }
                    else
                    {
                        // Threshold 0.5 and baseline 3.0: a falling 2.4 opens a trough. It drops
                        // to 1.0, and a rise to 1.6 records 1.0.
                        if (force < forced && force < currentMaximum - minPeakThreshold)
                        {
                            currentTrough = force;
                            isSearchingForTrough = true;
                        }
                    }
                }

                #endregion

                // Only valid samples update the previous force and the count, so count ends equal
                // to counter.
                forced = force;
                count++;
            }

            //negative max should be zero
            if (maxForce == Double.MinValue)
                maxForce = 0;
            if (minForce == Double.MaxValue)
                minForce = 0;

            // The slope is the force rise from touchdown to the maximum over the travel between
            // them. Each travel is measured from the first sample and corrected for deflection
            // with its own force. Touchdown 0.5 at 0.010 and a maximum of 4.5 at 0.030 give 4.0 /
            // 0.020 = 200. A zero travel leaves the slope at 0.
            if (isTouchdownFound)
            {
                var graphData1 = filteredMeasurementSamples[touchdownIndex];
                var height1 = new Position { x = graphData1.xPos, y = graphData1.yPos, z = graphData1.zPos, p = 0.0, };
                double dist1 = Math.Abs(CalculateDeflectionDistance(Position.Distance(positionPrev, height1, axes), touchdownForce, deflectionfactor));

                var graphData2 = filteredMeasurementSamples[maxIndex];
                var height2 = new Position { x = graphData2.xPos, y = graphData2.yPos, z = graphData2.zPos, p = 0.0, };
                double dist2 = Math.Abs(CalculateDeflectionDistance(Position.Distance(positionPrev, height2, axes), maxForce, deflectionfactor));

                double distance = Math.Abs(dist2 - dist1);

                if (distance != 0.0)
                    decreaseSlope = (maxForce - touchdownForce) / distance;
            }


            // The force range of the valid samples. It is 0 when none passed.
            double span = maxForce - minForce;


            double avgADC = 0;
            double stdADC = 0;

            double avgTempADC = 0;

            double avgForceMeasured = 0;

            // At last search for calibration results.
            var forceCalibration = Method as IMethodContainsCalibrationMeasurements;
            // Calibration methods supply their own measured and ADC averages. Otherwise the mean
            // and sample standard deviation of the valid forces are used. Forces 1, 2 and 3 give a
            // sum of 6 and a sum of squares of 14, so the mean is 2 and the deviation is sqrt((42
            // - 36) / 6) = 1.
            if (forceCalibration != null)
            {
                if (forceCalibration.MeasurementValue.HasValue)
                    avgForceMeasured = (double)forceCalibration.MeasurementValue;
                if (forceCalibration.MeasurementADCValue.HasValue)
                    avgADC = (double)forceCalibration.MeasurementADCValue;
                if (forceCalibration.TemperatureADCValue.HasValue)
                    avgTempADC = (double)forceCalibration.TemperatureADCValue;
            }
            else if (count > 0)
            {
                // rough estimate of noise.
                avgForceMeasured = sum / count;
                if (count > 1)
                {
                    stdADC = Math.Sqrt((count * sumSquare - sum * sum) / (count * (count - 1)));
                }
            }


            double area = 0;
            // The energy up to the peak: each step's deflection-corrected travel times its force,
            // summed up to but not including the maximum sample. Unlike the main loop, this loop
            // uses all axes and no absolute value, and it starts again from the first sample with
            // a previous force of 0.
            if (maxIndex > 0)
            {
                positionStart = new Position(positionPrev);
                forced = 0.0;
                for (var i = 0; i < maxIndex; i++)
                {
                    graphData = filteredMeasurementSamples[i];
                    force = sign * graphData.Force - nullforce;
                    var position = new Position { x = graphData.xPos, y = graphData.yPos, z = graphData.zPos };

                    var distance = CalculateDeflectionDistance(Position.Distance(positionPrev, position), force, deflectionfactor);

                    double time = graphData.Time;

                    if (graphSettings != null)
                        if (!graphSettings.ValidateValue(force, distance, time))
                            continue;               // Validate values outside a filter set in the IMethodPeel, am IMethodPolyImide or am IMethodWire.
                    
                    var d = CalculateDeflectionDistance(Position.Distance(positionStart, position), force - forced, deflectionfactor);
                    positionStart = new Position(position);
                    forced = force;
                    area += d * force;
                }
            }
            
            if (maxIndex < n)
            {
                // With no valid samples both n and maxIndex are 0, so this trace is skipped.
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "PeakForce = {0:F4} [N] (= {1:F2} [gf]) at index {2} (= time {3:F2} [s]", maxForce, maxForce / SiUnitsBase.NewtonPerGramForce, filteredMeasurementSamples[maxIndex].Index, filteredMeasurementSamples[maxIndex].Time));
                var gd = filteredMeasurementSamples[maxIndex];
                if (gd != null)
                    Trace.WriteLine("PeakForce @ sample " + gd.ToString());
            }

            double ed = 0;

            TestTimeInSeconds = 0;
            // The end force is the last sample's stored Force, without the sign or null value
            // applied. The test time is the last sample's rebuilt time. With an empty range, the
            // baseline and the clock span are used instead.
            var finalSample = filteredMeasurementSamples.LastOrDefault();
            if (finalSample == null)
            {
                ed = currentMaximum;
                TestTimeInSeconds = (double)(EndTime - StartTime).Seconds;
            }
            else
            {
                ed = finalSample.Force;
                TestTimeInSeconds = finalSample.Time;
            }



            double loopHeight = 0;
            var pull = method as IMethodPull;
            // The loop height from a pull method is reported as the Distance result only on a
            // first calculation. A recalculation reports 0.
            if ((pull != null) && ( ! recalculate))
                loopHeight = pull.LoopHeight;

            // Entries numbered below MaxPeak01 are removed here. Entries at or above it are
            // removed after the new results are added, so no result from an earlier run survives.
            if (TestResults == null)
            {
                TestResults = new List<ITestResult>();
            }
            else
            {
                // remove all results but the shear values that are added after the shear method has been completed.
                TestResults.RemoveAll(t => ((int)t.TestResultType) < (int)TestResultType.MaxPeak01);
            }

            // The twelve fixed results. EnergyEndValue is the step-energy total over all valid
            // samples, and EnergyPeakValue is the sum up to the peak.
            TestResults.AddRange(
                new List<ITestResult>
                    {
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.ForcePeakValue,
                                Value = maxForce
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.ForceAvgValue,
                                Value = avgForceMeasured,
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.ForceEndValue,
                                Value = ed
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.Distance,
                                Value = loopHeight
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.ADCAvgValue,
                                Value = avgADC,
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.ADCAvgTempValue,
                                Value = avgTempADC
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.EnergyEndValue,
                                Value = deviation,
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.EnergyPeakValue,
                                Value = area,
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.StandardDeviation,
                                Value = stdADC,
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.ForceMinimum,
                                Value = minForce,
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.ForceRange,
                                Value = span,
                            },
                        new TestResultSingleDouble
                            {
                                TestResultType = TestResultType.ForceSlope,
                                Value = decreaseSlope,
                            },
                    }
                );

            // remove all previous peaks and troughs found
            TestResults.RemoveAll(t => ((int)t.TestResultType) >= (int)TestResultType.MaxPeak01);

            // Peaks take consecutive numeric result types starting at MaxPeak01, in the order
            // found. Three peaks become MaxPeak01, MaxPeak01 + 1 and MaxPeak01 + 2.
            if (countPeak > 0)
            {
                var offsetPeak = (int)TestResultType.MaxPeak01;
                for (var i = 0; i < countPeak; i++)
                {
                    TestResults.Add(
                        new TestResultSingleDouble
                        {
                            TestResultType = (TestResultType)(i + offsetPeak),
                            Value = peaks[i],
                        }
                    );
                }
            }

            // Troughs are numbered the same way, starting at MinPeak01.
            if (countTrough > 0)
            {
                var offsetTrough = (int)TestResultType.MinPeak01;
                for (var i = 0; i < countTrough; i++)
                {
                    TestResults.Add(
                        new TestResultSingleDouble
                        {
                            TestResultType = (TestResultType)(i + offsetTrough),
                            Value = troughs[i],
                        }
                    );
                }
            }

            // These use the ForcePeakValue just added above, so they must come after the AddRange.
            var withSurface = method as IMethodWithSurfaceParameters;
            if ((withSurface != null) && withSurface.MeasurePressure)
            {
                this.AddTensileStrengthValue(withSurface.SurfaceParameters);
            }

            var withTorque = method as IMethodWithTorqueParameters;
            if ((withTorque != null) && withTorque.MeasureTorque)
            {
                this.AddTorqueValue(withTorque.ArmLength);
            }
        }

        /// <summary>
        /// A null evaluator is a no-op. Otherwise a custom result is added only when the method
        /// asks for one.
        /// </summary>
        public void Evaluate(IEvaluator evaluator)
        {
            if (evaluator == null)
                return;

            var withCustom = Method as IMethodWithCustomMeasurementParameters;
            if ((withCustom != null) && withCustom.MeasureCustom)
            {
                this.AddCustomValue(withCustom.CustomDescription, withCustom.CustomUnit, withCustom.CustomDecimals, withCustom.CustomFormula, evaluator);
            }
        }

        /// <summary>
        /// Creates the list on first use, so a null TemperatureEntries means no entry was ever
        /// added or read.
        /// </summary>
        public void AddTemperatureEntry(CondorSigma.TemperatureEntry temperatureEntry)
        {
            if (TemperatureEntries == null)
                TemperatureEntries = new List<CondorSigma.TemperatureEntry>();

            TemperatureEntries.Add(temperatureEntry);
        }

        /// <summary>
        /// computes sensortemeperature as the average of the TemperatureEntryList over the range of the event in MeasurementEvents.
        /// </summary>
        /// <param name="start">start sampleindex of the arity</param>
        /// <param name="end">end sampleindex of the arity</param>
        public void SetSensorTemperatureADCWithAverageTemperatureADCFromTo(uint start, uint end)
        {
            // Averages the ADC readings whose SampleIndex lies inclusively in the range. Entries
            // at 10 and 20 reading 100 and 200, with a range of 0..15, give 100. With no match the
            // value stays 0, and a null list leaves it unchanged.
            if (TemperatureEntries == null) return;

            SensorTemperatureADC = 0;
            double SensorTemperatureADCsum = 0;
            int li_n = 0;

            foreach (var entry in TemperatureEntries)
            {
                if ((entry.SampleIndex >= start) && (entry.SampleIndex <= end))
                {
                    SensorTemperatureADCsum += entry.TemperatureInADCounts;
                    li_n++;
                }
            }

            if (li_n > 0)
                SensorTemperatureADC = SensorTemperatureADCsum / li_n;
        }

        public void FinishMeasurement(ITester tester)
        {
            // Must be called once the tester has finished recording. It stamps the end time and
            // copies the sample frequency before anything is cleared.
            this.EndTime = DateTimeOffset.Now;

            // Store the sample-rate, which is available through the tester-parameters and the tester-settings.
            SampleFrequency = tester.SampleFrequency;

            // Store the measurement events as the ForceGraphsDatas, which were added since LoggingJob_Main_OnValidate().
            if ((Method != null) && (Method.CreateForceGraph))
            {
                // Takes the tester's sample list and merges its events only when the method
                // creates a force graph. The tester's buffer is cleared in every case.
                MeasurementSamples = tester.ForceGraphDatas;

                // Store the measurement events as the measurement events, which were added since LoggingJob_Main_OnValidate().
                MergeMeasurementEvents(tester.MeasurementEvents);
            }

            // Clear the ForceGraphsDatas in the Tester object, such that they are not used accidentally  by any next measurement.
            tester.ForceGraphDataClear();
        }

        /// <summary>
        /// retrieves TestResultType '0' and computes the tensile strength if a surface area is available.
        /// </summary>
        /// <param name="shape"></param>
        public void AddTensileStrengthValue(IShape shape)
        {
            // Divides the stored peak force by the shape's area and replaces any earlier Pressure
            // result. With 0.2 over an area of 0.0001, the pressure is 2000. Nothing happens for a
            // zero area or when Calculate has not stored a peak yet.
            var currentBondArea = shape.GetArea();
            if (currentBondArea != 0 && TestResults != null)
            {
                ITestResult testResult = TestResults.Find(t => t.TestResultType == TestResultType.ForcePeakValue);
                if (testResult != null)
                {
                    var forceValue = testResult.Value;
                    var pressure = forceValue / currentBondArea;

                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Tensile strength = {0:F2} [gf]/{1,-7:F1} [µm²]  = {2,-10:F6} [gf/µm²]", forceValue / SiUnitsBase.NewtonPerGramForce, currentBondArea * (1000000.0 * 1000000.0), pressure / (SiUnitsBase.NewtonPerGramForce * 1000000.0 * 1000000.0)));
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Tensile strength = {0:F2} [gf]/{1,-7:F4} [mil²] = {2,-10:F6} [gf/mil²]", forceValue / SiUnitsBase.NewtonPerGramForce, currentBondArea * (39370.07874015748 * 39370.07874015748), pressure / (SiUnitsBase.NewtonPerGramForce * 39370.07874015748 * 39370.07874015748)));

                    var previousTestResult = TestResults.Find(t => t.TestResultType == TestResultType.Pressure);
                    if (previousTestResult != null)
                        TestResults.Remove(previousTestResult);

                    TestResults.Add(new TestResultSingleDouble { TestResultType = TestResultType.Pressure, Value = pressure });
                }
            }
        }

        /// <summary>
        /// Multiplies the stored peak force by the arm length and replaces any earlier Torque
        /// result. Peak 0.5 with arm 0.002 gives 0.001. It needs Calculate to have run first.
        /// </summary>
        public void AddTorqueValue(double armLength)
        {
            if (TestResults != null)
            {
                ITestResult testResult = TestResults.Find(t => t.TestResultType == TestResultType.ForcePeakValue);
                if (testResult != null)
                {
                    var forceValue = testResult.Value;
                    var torque = forceValue * armLength;

                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Torque = {0:F2} [gf] * {1,-7:F1} [µm]  = {2,-10:F6} [gfµm]", forceValue / SiUnitsBase.NewtonPerGramForce, armLength * 1e6, torque * 1e6 / SiUnitsBase.NewtonPerGramForce));
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Torque = {0:F2} [gf] * {1,-7:F1} [mil]  = {2,-10:F6} [gfmil]", forceValue / SiUnitsBase.NewtonPerGramForce, armLength * 39370.07874015748, torque * 39370.07874015748 / SiUnitsBase.NewtonPerGramForce));

                    var previousTestResult = TestResults.Find(t => t.TestResultType == TestResultType.Torque);
                    if (previousTestResult != null)
                        TestResults.Remove(previousTestResult);

                    TestResults.Add(new TestResultSingleDouble { TestResultType = TestResultType.Torque, Value = torque });
                }
            }
        }

        /// <summary>
        /// Evaluates custom and accessible TestResult-values and Axis-positions.
        /// Add the method-defined test-result-valuetype as TestResultType.Custom to the measurement.
        /// </summary>
        public void AddCustomValue(string description, string unit, int decimals, string formula, IEvaluator evaluator)
        {
            // Forwards to the base helper, which evaluates the formula and adds the result to this
            // measurement's TestResults.
            base.AddCustomValue(TestResults, description, unit, decimals, formula, evaluator);
        }

        /// <summary>
        /// Finds the position of the filtered measurementsampled with the maximum force.
        /// </summary>
        /// <returns></returns>
        public Position FindTestPosition()
        {
            // Within the same index range as Calculate, finds the first sample with the highest
            // stored Force (no sign or null value applied) and returns its x, y and z with p taken
            // from StartPosition. Returns null when there are no samples.
            if (MeasurementSamples?.Count > 0)
            {
                uint sampleIndexStart;
                uint sampleIndexEnd;
                DetermineAreaToCalculate(out sampleIndexStart, out sampleIndexEnd);

                var filteredMeasurementSamples = MeasurementSamples.FindAll(m => m.Index >= sampleIndexStart && m.Index <= sampleIndexEnd);
                if (filteredMeasurementSamples != null)
                {
                    var maxForce = filteredMeasurementSamples.Max(f => f.Force);

                    var mesasurementSample = filteredMeasurementSamples.Find(f => f.Force == maxForce);
                    if (mesasurementSample != null)
                    {
                        return new Position { x = mesasurementSample.xPos, y = mesasurementSample.yPos, z = mesasurementSample.zPos, p = StartPosition.p };
                    }
                }
            }

            return null;
        }

        // searches by test-result-type and adds otherwise.
        private void AddTestResultType(TestResultType type, double val)
        {
            // Replaces at most one existing entry of the type and then appends the new value.
            // ReadXml uses it to turn old standalone force elements into test results.
            if (TestResults == null)
            {
                TestResults = new List<ITestResult>();
            }

            var testResult = TestResults.Find(t => t.TestResultType == type);
            if (testResult != null)
            {
                TestResults.Remove(testResult);
            }

            TestResults.Add(new TestResultSingleDouble
            {
                TestResultType = type,
                Value = val
            });
        }

        /// <summary>
        /// Walks every element in a flat loop and dispatches on its name. A container element
        /// creates its list, and the child elements that follow are appended to it, so a container
        /// must come before its children. A later "TestResults" element replaces values added from
        /// the old standalone elements. Names not listed go to the base class, and reading stops at
        /// the closing "Measurement" element.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var name = reader.Name;
                    switch (name)
                    {
                        case "Axes":
                            Axes = new List<LinearAxis>();
                            break;
                        case "Axis":
                            // Parses the enum name that WriteXml wrote with ToString().
                            var axis = (LinearAxis)Enum.Parse(typeof(LinearAxis), reader.ReadString());
                            Axes.Add(axis);
                            break;
                        case "SampleFrequency":
                            SampleFrequency = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        // in all likelihood this is a old measurement file
                        case "PeakForce":
                            AddTestResultType(TestResultType.ForcePeakValue, double.Parse(reader.ReadString(), CultureInfo.InvariantCulture));
                            break;
                        // in all likelihood this is a old measurement file
                        case "EndForce":
                            AddTestResultType(TestResultType.ForceEndValue, double.Parse(reader.ReadString(), CultureInfo.InvariantCulture));
                            break;
                        // in all likelihood this is a old measurement file
                        case "AvgForce":
                            AddTestResultType(TestResultType.ForceAvgValue, double.Parse(reader.ReadString(), CultureInfo.InvariantCulture));
                            break;
                        case "AvgTempADC":
                            AddTestResultType(TestResultType.ADCAvgTempValue, double.Parse(reader.ReadString(), CultureInfo.InvariantCulture));
                            break;
                        // in all likelihood this is a old measurement file
                        case "Distance":
                            AddTestResultType(TestResultType.Distance, double.Parse(reader.ReadString(), CultureInfo.InvariantCulture));
                            break;
                        // in all likelihood this is a old measurement file
                        case "AvgADC":
                            AddTestResultType(TestResultType.ADCAvgValue, double.Parse(reader.ReadString(), CultureInfo.InvariantCulture));
                            break;
                        case "Filter":
                            Filter = LocalXmlUtils.Read<IDspFilter>(reader);
                            break;
                        case "TemperatureEntries":
                            TemperatureEntries = new List<CondorSigma.TemperatureEntry>();
                            break;
                        case "TemperatureEntry":
                            // The entry reads its own content from the reader's current position
                            // before the loop goes on.
                            var sr = new CondorSigma.TemperatureEntry();
                            sr.ReadXml(reader);
                            TemperatureEntries.Add(sr);
                            break;
                        case "MeasurementSamples":
                            MeasurementSamples = new List<ForceGraphData>();
                            break;
                        case "TestResults":
                            TestResults = new List<ITestResult>();
                            break;
                        case "TestResultSingleDouble":
                            var tr = new TestResultSingleDouble();
                            tr.ReadXml(reader);
                            TestResults.Add(tr);
                            break;
                        case "ForceGraphData":
                            var f = new ForceGraphData();
                            f.ReadXml(reader);
                            MeasurementSamples.Add(f);
                            break;
                        // WriteXml names each sample element after its runtime type, so the
                        // extended type can be told apart and rebuilt here.
                        case "ForceGraphDataExtended":
                            var fe = new ForceGraphDataExtended();
                            fe.ReadXml(reader);
                            MeasurementSamples.Add(fe);
                            break;
                        case "StartPoint":
                            StartPoint = new Position();
                            StartPoint.ReadXml(reader);
                            break;
                        case "EndPoint":
                            EndPoint = new Position();
                            EndPoint.ReadXml(reader);
                            break;
                        default:
                            ReadXMLElement(reader.Name, reader);
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Measurement")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the base content first and then each optional section. Collection items are named
        /// after their runtime type, so ReadXml can choose the class to create. Null members are
        /// left out, and ReadXml then leaves them unset.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            if (Axes != null)
            {
                // in Sigma presented in format "pelvilia" : x, y, z, 0
                writer.WriteStartElement("Axes");
                foreach (var item in Axes)
                {
                    writer.WriteElementString("Axis", item.ToString());
                }
                writer.WriteEndElement();
            }

            // The "R" format with invariant culture makes the value parse back to the same double
            // in ReadXml.
            writer.WriteElementString("SampleFrequency", SampleFrequency.ToString("R", CultureInfo.InvariantCulture));

            if (Filter != null)
            {
                // Written with type information, so that LocalXmlUtils.Read in ReadXml can rebuild
                // the concrete filter behind the interface.
                XmlUtils.XmlWriteWithTypeInfo(writer, "Filter", Filter as IXmlSerializable);
            }

            if (TemperatureEntries != null)
            {
                writer.WriteStartElement("TemperatureEntries");
                foreach (var temp in TemperatureEntries)
                {
                    var te = temp; //workaround for warning CA2202
                    writer.WriteStartElement(temp.GetType().Name);
                    te.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            if (TestResults != null)
            {
                writer.WriteStartElement("TestResults");
                foreach (var forceGraph in TestResults)
                {
                    writer.WriteStartElement(forceGraph.GetType().Name);
                    forceGraph.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            if (MeasurementSamples != null)
            {
                Trace.WriteLine(string.Format("  writing {0} samples", MeasurementSamples.Count));

                writer.WriteStartElement("MeasurementSamples");
                foreach (var forceGraph in MeasurementSamples)
                {
                    writer.WriteStartElement(forceGraph.GetType().Name);
                    forceGraph.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            
            
            // writing complex objects
            if (StartPoint != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "StartPoint", StartPoint);

            if (EndPoint != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "EndPoint", EndPoint);

        }

        #region IMM
        /// <summary>
        /// Compares the base part first and then each member. Lists are compared element by element
        /// through Utils.CompareLists, and single objects through Utils.Equals.
        /// </summary>
        public bool Equals(MeasurementForce other)
        {
            if (other == null)
                return false;

            if (!base.Equals(other))
                return false;

            if (!Utils.CompareLists(Axes, other.Axes))
                return false;
            if (SampleFrequency != other.SampleFrequency)
                return false;

            if (!Utils.CompareLists(TestResults, other.TestResults))
                return false;

            if (!Utils.Equals(Filter, other.Filter))
                return false;

            if (!Utils.CompareLists(TemperatureEntries, other.TemperatureEntries))
                return false;

            if (!Utils.CompareLists(MeasurementSamples, other.MeasurementSamples))
                return false;
            
            if (!Utils.Equals(StartPoint, other.StartPoint))
                return false;

            if (!Utils.Equals(EndPoint, other.EndPoint))
                return false;

            return true;
        }

        public override bool Equals(object other)
        {
            // A null argument or an object of another type fails the "is" test and returns false.
            if (!(other is MeasurementForce))
                return false;
            return this.Equals((MeasurementForce)other);
        }

        /// <summary>
        /// XORs the base hash with the hash of each member that is not null. A null member adds
        /// nothing.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = base.GetHashCode();
            hash = hash ^ SampleFrequency.GetHashCode();

            if (TestResults != null)
                hash = hash ^ TestResults.GetHashCode();

            if (Axes != null)
                hash = hash ^ Axes.GetHashCode();
            if (Filter != null)
                hash = hash ^ Filter.GetHashCode();

            if (TemperatureEntries != null)
                hash = hash ^ TemperatureEntries.GetHashCode();

            if (MeasurementSamples != null)
                hash = hash ^ MeasurementSamples.GetHashCode();

            if (StartPoint != null)
                hash = hash ^ StartPoint.GetHashCode();

            if (EndPoint != null)
                hash = hash ^ EndPoint.GetHashCode();

            return hash;
        }
        #endregion

        #region Interface IMeasurement
        /// <summary>
        /// Explicit IMeasurement members that only read or write the inherited base class members
        /// of the same name.
        /// </summary>
        DateTimeOffset IMeasurement.StartTime
        {
            get { return StartTime; }
        }

        DateTimeOffset IMeasurement.EndTime
        {
            get { return EndTime; }
            set { EndTime = value; }
        }

        Double IMeasurement.TestTimeInSeconds
        {
            get { return TestTimeInSeconds; }
        }

        string IMeasurement.Remark
        {
            get { return Remark; }
            set { Remark = value; }
        }

        string IMeasurement.AutomationDesignation
        {
            get { return AutomationDesignation; }
            set { AutomationDesignation = value; }
        }

        long IMeasurement.ResultcodeIndex
        {
            get { return ResultcodeIndex; }
            set { ResultcodeIndex = value; }
        }

        int IMeasurement.SequenceNr
        {
            get { return SequenceNr; }
            set { SequenceNr = value; }
        }

        int IMeasurement.SampleNr
        {
            get { return SampleNr; }
            set { SampleNr = value; }
        }

        User IMeasurement.User
        {
            get { return User; }
            set { User = value; }
        }

        List<IMeasurementEvent> IMeasurement.MeasurementEvents
        {
            get { return MeasurementEvents; }
        }

        void IMeasurement.AddMeasurementEvent(IMeasurementEvent measurementEvent)
        {
            AddMeasurementEvent(measurementEvent);
        }

        /// <summary>
        /// Forwards to the path-based overload inherited from the base class.
        /// </summary>
        void IMeasurement.SaveAsCSV(string pathName)
        {
            SaveAsCSV(pathName);
        }
        #endregion

        #region Interface IMeasurementRequiringBondTester
        /// <summary>
        /// Explicit IMeasurementRequiringBondTester members that pass straight through to the
        /// inherited base class members. Tester, Method and the sensor temperatures are read-only
        /// through this interface.
        /// </summary>
        Position IMeasurementRequiringBondTester.StartPosition
        {
            get
            {
                return StartPosition;
            }

            set
            {
                StartPosition = value;
            }
        }

        ITester IMeasurementRequiringBondTester.Tester
        {
            get { return Tester; }
        }

        IMethod IMeasurementRequiringBondTester.Method
        {
            get { return Method; }
        }

        IMeasurementUnit IMeasurementRequiringBondTester.MeasurementUnit
        {
            get { return MeasurementUnit; }
            set { MeasurementUnit = value; }
        }
        ISensorAssembly IMeasurementRequiringBondTester.SensorAssembly
        {
            get { return SensorAssembly; }
            set { SensorAssembly = value; }
        }
        Nullable<Boolean> IMeasurementRequiringBondTester.TemperatureCompensationInEffect
        {
            get { return TemperatureCompensationInEffect; }
            set { TemperatureCompensationInEffect = value; }
        }
        Double IMeasurementRequiringBondTester.SensorTemperature
        {
            get { return SensorTemperature; }
        }
        Double IMeasurementRequiringBondTester.SensorTemperatureADC
        {
            get { return SensorTemperatureADC; }
        }
        #endregion

    }
}
