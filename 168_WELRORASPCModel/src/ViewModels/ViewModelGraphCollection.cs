/*
 * Builds the plotted force curves for one bond-test measurement: the constructor reads the
 * measurement's samples, signs their forces by the method's test direction, optionally drops
 * samples until a force threshold is first exceeded, and turns each kept sample into a
 * ViewModelGraphData point. Each point carries a time X value, a corrected travel-distance X value
 * and a scaled force Y value. The points go into GraphData, which change notifications expose to a
 * view together with the label and title texts. A cancellation token can stop the build between
 * samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using ImageMeasurementTool;

namespace WELRORA.SPCModel.ViewModels
{
    public class ViewModelGraphCollection : SimpleINotifyPropertyChangedImplementation, IMeasurementCollectionGraphData
    {
        public int SampleNr
        {
            get { return _sampleNr; }
            private set
            {
                // GraphLabel is derived from this value, so a change raises a notification for it
                // as well.
                if (_sampleNr != value)
                {
                    _sampleNr = value;
                    OnPropertyChanged("SampleNr");
                    OnPropertyChanged("GraphLabel");
                }
            }
        }

        public int MeasurementNr
        {
            get { return _measurementNr; }
            private set
            {
                if (_measurementNr != value)
                {
                    _measurementNr = value;
                    OnPropertyChanged("MeasurementNr");
                    OnPropertyChanged("GraphLabel");
                }
            }
        }

        /// <summary>
        /// For example, sample 3 and measurement 7 give "3,7".
        /// </summary>
        public string GraphLabel { get { return string.Format("{0},{1}", SampleNr, MeasurementNr); } }
        public string MeasurementFileName { get; private set; }
        public string FDGraphTitleBar { get; private set; }
        public string FTGraphTitleBar { get; private set; }
        public AsyncObservableCollection<IMeasurementGraphData> GraphData { get; }

        #region Fields
        int _sampleNr;
        int _measurementNr;
        #endregion

        /// <summary>
        /// All work happens here; the token is checked before and after each sample, so a cancelled
        /// build leaves only the points added so far.
        /// </summary>
        public ViewModelGraphCollection(IMeasurement imeasurement, CancellationToken cancelation, double correlation, double deflection, List<LinearAxis> axischoice)
        {
            GraphData = new AsyncObservableCollection<IMeasurementGraphData>();
            SampleNr = imeasurement.SampleNr;
            MeasurementNr = imeasurement.SequenceNr;
            MeasurementFileName = WELRORA.CondorSigma.BaseMeasurement.SuggestFileNameMeasurement(SampleNr, MeasurementNr);
            FTGraphTitleBar = string.Format(Resources.ViewModelGraphCollection_FTTitle, MeasurementFileName);
            FDGraphTitleBar = string.Format(Resources.ViewModelGraphCollection_FDTitle, MeasurementFileName);

            var mList = ((IMeasurementRequiringBondTester)imeasurement).GetMeasurementSamples();
            // Stays true when the measurement has no method, so forces are then used unchanged.
            bool positiveForce = true;
            IMethod method = ((IMeasurementRequiringBondTester)imeasurement).Method;
            MeasurementGraphSettings graphSettings = imeasurement == null ? null : ((IMethodRequiringBondTester)((IMeasurementRequiringBondTester)imeasurement).Method)?.MeasurementGraphSettings;
            double? graphThreshold = graphSettings?.GraphThreshold;

            if (method != null)
                positiveForce = ((IMethodRequiringBondTester)method).HasPositiveTestDirection();

            if (mList?.Count > 0)
            {
                // The first sample's position is the reference point from which every later
                // distance is measured.
                var mFirst = mList.FirstOrDefault();
                var CenterPosition = new WELRORA.MoveApi.Position
                {
                    x = mFirst.xPos,
                    y = mFirst.yPos,
                    z = mFirst.zPos,
                };

                var lGraphData = new List<IMeasurementGraphData>();
                int counter = 0;
                // Once set, this stays set, so samples after the first one above the threshold are
                // kept even if their force falls again.
                bool bGraphThresholdReached = false;
                foreach (var m in mList)
                {
                    if (cancelation.IsCancellationRequested)
                        break;

                    double force = m.Force;
                    // With a negative test direction, forces are negated so the threshold test and
                    // the plotted values work on the same sign.
                    double forceSigned = positiveForce ? force : -force;
                    if (graphThreshold != null && !bGraphThresholdReached)
                    {
                        if (forceSigned > graphThreshold)
                            bGraphThresholdReached = true;
                    }
                    // Example: threshold 0.5 and signed forces 0.2, 0.6, 0.3 keep only the 0.6 and
                    // 0.3 samples; with no threshold every sample is kept.
                    if (graphThreshold == null || bGraphThresholdReached)
                    {
                        // forceY only feeds the distance correction below, while forceX becomes
                        // the plotted Y value.
                        double forceY = forceSigned * deflection;
                        double forceX = forceSigned * correlation * UnitForcePreset.Factor;
                        var vLinear = new Position { x = m.xPos, y = m.yPos, z = m.zPos };
                        // The same displacement is measured over the measurement's own axes here
                        // and over the caller's axis choice on the next line.
                        var totalDistTCP = MoveApi.Position.Distance(vLinear, CenterPosition, ((IMeasurementRequiringBondTester)imeasurement).Axes);
                        var totalDistGanthry = MoveApi.Position.Distance(vLinear, CenterPosition, axischoice);
                        // The zero guard covers the first sample, whose distance from the
                        // reference point is 0.
                        double ddd = (totalDistTCP == 0) ? 0 : totalDistGanthry / totalDistTCP;
                        // Example: a 4 over 2 distance ratio gives ddd 2, and with forceY 0.5 the
                        // corrected distance is 4 - 2 * 0.5 = 3.
                        double forceXtCorrect = totalDistGanthry - ddd * forceY;
                        // Counter numbers only the kept points from 0, while Index keeps the
                        // sample's own index.
                        lGraphData.Add(new ViewModelGraphData { Counter = counter, Index = m.Index, XTimeValue = m.Time, XDistValue = forceXtCorrect * UnitLengthPreset.Factor, YValue = forceX, });
                        counter++;
                    }
                    if (cancelation.IsCancellationRequested)
                        return;

                    // The public collection is refilled from the local list after every sample.
                    GraphData.Clear();
                    foreach (IMeasurementGraphData graphData in lGraphData) GraphData.Add(graphData);
                }
            }
        }
    }

    /// <summary>
    /// A plain data point; its Dispose methods release nothing.
    /// </summary>
    public class ViewModelGraphData : IMeasurementGraphData, IDisposable
    {
        public int Counter { get; set; }
        public uint Index { get; set; }
        public double YValue { get; set; }
        public double XTimeValue { get; set; }
        public double XDistValue { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        { }
    }
}
