/*
 * Supplies the data for a trend line chart of one sample's results. LoadMeasurementsForSample
 * keeps only that sample's measurements and takes each one's result of the chosen type. It scales
 * CorrelatedResult by the current unit factor into CalculatedResult and collects these in one
 * list. A handler on the source collection then keeps the list in step, and a sorted view over the
 * list is exposed. Axis bounds follow the data unless method settings give a fixed minimum or UCL;
 * the warning and control bands are shown only when both limits exist. The base graph class gets
 * the name and view through the two overrides.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCModel.ViewModels
{
    public sealed class ViewModelTrendLineGraph : ViewModelBaseGraph, ITrendLineGraphViewModel
    {
        /// <summary>
        /// Used only for the graph name.
        /// </summary>
        private int _sampleNr;
        private double _valueMinimum;
        private double _valueMaximum;

        /// <summary>
        /// While true, each data change recomputes ValueMinimum; it is set to false once the method
        /// supplies a fixed minimum.
        /// </summary>
        private bool _dynamicminvalues = true;
        private bool _dynamicmaxvalues = true;

        /// <summary>
        /// The chart's backing list; it is not observable, so every change must be followed by a
        /// view Refresh.
        /// </summary>
        private readonly List<ISPCMeasurementResult> _measurementResults = new List<ISPCMeasurementResult>();

        #region Properties

        public ICollectionView CollectionViewValues { get; private set; }

        public string CategoryLabel { get; private set; }

        public string ValueLabel { get; private set; }

        public string ValueFormat { get; private set; }

        public Visibility ShowControlLimits { get; private set; }

        public double ValueMinimum
        {
            get { return _valueMinimum; }
            private set
            {
                // Notifies only on a real change, so repeated recomputation does not flood the
                // binding.
                if (_valueMinimum != value)
                {
                    _valueMinimum = value;
                    OnPropertyChanged("ValueMinimum");
                }
            }
        }

        public double ValueMaximum
        {
            get { return _valueMaximum; }
            private set
            {
                if (_valueMaximum != value)
                {
                    _valueMaximum = value;
                    OnPropertyChanged("ValueMaximum");
                }
            }
        }

        public double ValueLCL { get; private set; }

        /// <summary>
        /// Band height, computed as lcl minus the lower warning threshold, e.g. lcl 12 and
        /// threshold 10 give 2; it stays 0 unless both are known.
        /// </summary>
        public double ValueUCLToLCL { get; private set; }

        public double ValueAGL { get; private set; }

        /// <summary>
        /// A thin marker width tied to the axis range, set only with an AGL value.
        /// </summary>
        public double ValueAGLWidth { get; private set; }

        /// <summary>
        /// Property names on ISPCMeasurementResult that the chart binds to.
        /// </summary>
        public string CategoryProperty { get; } = "MeasurementNr";
        public string ValueProperty { get; } = "CalculatedResult";
        #endregion Properties


        /// <summary>
        /// Holds no data until LoadMeasurementsForSample is called.
        /// </summary>
        public ViewModelTrendLineGraph()
        {
            InitCommands();
        }

        /// <summary>
        /// With data the range is padded by 10%: results 50..80 give 45..88. Without data both
        /// dynamic bounds drop to 0. Negative results are padded outward too.
        /// </summary>
        private void SetDynamicMinMaxValues()
        {
            if (_measurementResults == null || _measurementResults.Count == 0)
            {
                if (_dynamicminvalues)
                    ValueMinimum = 0;
                if (_dynamicmaxvalues)
                    ValueMaximum = 0;
                return;
            }

            var min = _measurementResults.Min(r => r.CalculatedResult);
            var max = _measurementResults.Max(r => r.CalculatedResult);
            if (_dynamicminvalues)
                ValueMinimum = min - 0.1 * Math.Abs(min);
            if (_dynamicmaxvalues)
                ValueMaximum = max + 0.1 * Math.Abs(max);
        }

        private void AddMeasurementsToMeasurementResults(IEnumerable<ISPCMeasurement> measurements, TestResultType resultType, double factor)
        {
            try
            {
                // The enum's numeric value, cast to byte, is matched against each result's
                // ResultNr.
                var resultNr = (byte)resultType;

                foreach (var measurement in measurements)
                {
                    var measurementResult =
                        measurement.SPCMeasurementResults.FirstOrDefault(r => r.ResultNr == resultNr);

                    // A measurement without a result of this type adds nothing.
                    if (measurementResult == null) continue;

                    // Overwrites the result object in place, e.g. CorrelatedResult 2.5 with factor
                    // 1000 gives 2500.
                    measurementResult.CalculatedResult = factor * measurementResult.CorrelatedResult;

                    _measurementResults.Add(measurementResult);
                    // Bounds are recomputed after each added item, not once per batch.
                    SetDynamicMinMaxValues();
                }
            }
            catch(Exception ex)
            {
                // Reported and swallowed; items added before the failure stay in the list.
                Utils.HandleException(ex, false);
            }
        }

        private void RemoveMeasurementsFromMeasurementResults(IEnumerable<ISPCMeasurement> measurements)
        {
            foreach (ISPCMeasurement measurement in measurements)
            {
                // Matches by sample and measurement number, so removals from other samples find
                // nothing; only the first match is removed.
                ISPCMeasurementResult result = _measurementResults.FirstOrDefault(r => r.SampleNr == measurement.SampleNr && r.MeasurementNr == measurement.MeasurementNr);

                if (result != null)
                {
                    _measurementResults.Remove(result);
                    SetDynamicMinMaxValues();
                }
            }
        }

        public void LoadMeasurementsForSample(DispatchedObservableCollection<ISPCMeasurement> measurements, int samplenr, TestResultType resulttype, UnitSettings unitsettings, IMethod currentimethod)
        {
            // A null collection leaves everything unset, including the view.
            if (measurements == null) return;

            _sampleNr = samplenr;

            // Only this sample's measurements are shown; the handler below filters added items the
            // same way.
            IEnumerable<ISPCMeasurement> spcmeasurements = measurements.Where(m => m.SampleNr == samplenr);

            //ensure, that the currect settings are there, because the UpdateFromSPCMeasurment will cause multiple 
            //collection changes and we don't have to set the UnitSettings for each event again
            TestResultUnitSettings.SetUnitSettings(unitsettings);
            // Sets the unit preset before its Factor is read for the conversion below.
            TestResultUnitSettings.SetUserUnitforTestResult(resulttype);

            AddMeasurementsToMeasurementResults(spcmeasurements, resulttype, UnitCurrentTestResultPreset.Factor);

            // The handler captures samplenr, resulttype and unitsettings. It first restores the
            // unit settings if another graph changed the shared current result type, so Factor is
            // the right one for added items.
            measurements.CollectionChangedMultiItem +=
                new NotifyCollectionChangedEventHandler(delegate(object s, NotifyCollectionChangedEventArgs e)
                {
                    //ensure, that the currect settings are there, because the UpdateFromSPCMeasurment will cause multiple 
                    //collection changes and we don't have to set the UnitSettings for each event again
                    if (resulttype != TestResultUnitSettings.GetCurrentTestresultType())
                    {
                        TestResultUnitSettings.SetUnitSettings(unitsettings);
                        TestResultUnitSettings.SetUserUnitforTestResult(resulttype);
                    }
                    //remove all items
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        // Reset drops every collected result.
                        _measurementResults.Clear();
                    }
                    //add new items
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        // Only added items of this sample are taken.
                        if (e.NewItems != null)
                            AddMeasurementsToMeasurementResults(e.NewItems.OfType<ISPCMeasurement>().Where(m => m.SampleNr == samplenr), resulttype,UnitCurrentTestResultPreset.Factor);
                    }
                    
                    if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        if (e.OldItems != null)
                        {
                            RemoveMeasurementsFromMeasurementResults(e.OldItems.OfType<ISPCMeasurement>());
                        }
                    }

                    // Null until the view is created below.
                    CollectionViewValues?.Refresh();
                });

            // The default view wraps the same list, and the sort keeps points ordered by
            // MeasurementNr whatever the insertion order.
            CollectionViewValues = CollectionViewSource.GetDefaultView(_measurementResults);
            CollectionViewValues.SortDescriptions.Add(new SortDescription("MeasurementNr", ListSortDirection.Ascending));

            CategoryLabel = Resources.ViewTrendLineGraph_MeasurementNr;
            ValueLabel = UnitCurrentTestResultPreset.UnitInBrackets;
            ValueFormat = UnitCurrentTestResultPreset.GetLabelFormat();

            // Needed when no measurement matched: the add path never called it, so both dynamic
            // bounds are set to 0 here.
            SetDynamicMinMaxValues();

            // Limits start hidden and zero, so a missing method or incomplete settings leave no
            // stale band.
            ShowControlLimits = Visibility.Collapsed;

            ValueAGL = 0;
            ValueAGLWidth = 0;
            ValueLCL = 0;
            ValueUCLToLCL = 0;

            if (currentimethod != null)
            {
                double? minvalue;
                double? lowerWarningThreshold;
                double? aglvalue;
                double? lcl;
                double? ucl;

                // The limits come back already scaled by the same factor as the results; each one
                // may be absent.
                Services.MethodSettingsServices.GetMethodControlLimits(currentimethod, resulttype, UnitCurrentTestResultPreset.Factor, out minvalue, out lowerWarningThreshold, out aglvalue, out lcl, out ucl);

                if (minvalue.HasValue)
                {
                    // A fixed minimum replaces the data-based one, and clearing the flag keeps
                    // later data changes from overriding it.
                    ValueMinimum = minvalue.GetValueOrDefault();
                    _dynamicminvalues = false;
                }

                if (ucl.HasValue)
                {
                    // The UCL fixes the axis maximum even when no band is shown.
                    ValueMaximum = ucl.GetValueOrDefault();
                    _dynamicmaxvalues = false;
                }

                if (lowerWarningThreshold.HasValue)
                {
                    // Bands need both the lower warning threshold and the lcl; the UCL alone only
                    // fixes the axis.
                    if ((lcl.HasValue))
                    {
                        ValueLCL = lowerWarningThreshold.GetValueOrDefault();
                        ValueUCLToLCL = lcl.GetValueOrDefault() - lowerWarningThreshold.GetValueOrDefault();

                        if (aglvalue.HasValue)
                        {
                            ValueAGL = aglvalue.GetValueOrDefault();
                            // One 400th of the axis range as it stands now, e.g. 0 to 200 gives
                            // 0.5.
                            ValueAGLWidth = (ValueMaximum - ValueMinimum) / 400;
                        }

                        ShowControlLimits = Visibility.Visible;
                    }
                }
            }
        }

        protected override string GetGraphName()
        {
            // Inserts the sample number into the resource format string.
            return String.Format(Resources.SampleTrendGraph, _sampleNr);
        }

        protected override UIElement GetViewForViewModel()
        {
            return _graphEngine.ViewTrendLineGraph(this);
        }
    }
}
