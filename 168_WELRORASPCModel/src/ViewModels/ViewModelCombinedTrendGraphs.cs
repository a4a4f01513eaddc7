/*
 * Prepares a two-panel trend chart over per-category statistics: the average with its min-to-max
 * range in one panel and the standard deviation in the other. LoadCombined first sets the global
 * unit settings and test-result type, so the labels, number format and control-limit factor read
 * afterwards come from that unit preset. SetDynamicMinMaxValues pads both axes from the data and
 * reruns on every collection change. The method's specification limits then pin the first axis,
 * and control limits are shown only for the first panel.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.SPCModel.Services;
using WELRORA.StatisticsSpcAware;

namespace WELRORA.SPCModel.ViewModels;

public class ViewModelCombinedTrendGraphs : ViewModelBaseGraph, ICombinedTrendGraph
{
    //Properties---------------------------------------------------------------------------------------------------------
    public ICollectionView CollectionViewValues { get; private set; }
    /// <summary>
    /// Fixed property paths the view binds to; unlike the candle graph, they do not vary with the
    /// kind of statistics.
    /// </summary>
    public string Value1Property => "Avg";
    public string Min1Property => "SafeMin";
    public string Max1Property => "SafeMax";
    public string Value2Property => "StandardDev";
    public string Avg1Label => Resources.ViewModelCombinedTrendGraphs_Avg;
    public string Value1Label { get; private set; }
    public string Range1Label => Resources.ViewModelCandleTrendGraph_Range;
    public string Value1Format { get; private set; }
    public string StdDevLabel => Resources.ViewModelCombinedTrendGraphs_Sdv;
    public string Value2Label { get; private set; }
    public string Value2Format { get; private set; }
    public string CategoryProperty => "Category";
    public Visibility ShowControlLimitsValue1 { get; private set; }
    public double Value1LCL { get; private set; }
    public double Value1UCLToLCL { get; private set; }
    public double Value1AGL { get; private set; }
    public double Value1AGLWidth { get; private set; }
    public Visibility ShowControlLimitsValue2 { get; private set; }
    public double Value2LCL { get; private set; }
    public double Value2UCLToLCL { get; private set; }
    public double Value2AGL { get; private set; }
    public double Value2AGLWidth { get; private set; }

    public double Value1Minimum
    {
        get => _value1Minimum;
        private set
        {
            if (_value1Minimum == value) return;
            _value1Minimum = value;
            OnPropertyChanged(nameof(Value1Minimum));
        }
    }
    public double Value1Maximum
    {
        get => _value1Maximum;
        private set
        {
            if (_value1Maximum == value) return;
            _value1Maximum = value;
            OnPropertyChanged(nameof(Value1Maximum));
        }
    }
    public double Value2Minimum
    {
        get => _value2Minimum;
        private set
        {
            if (_value2Minimum == value) return;
            _value2Minimum = value;
            OnPropertyChanged(nameof(Value2Minimum));
        }
    }
    public double Value2Maximum
    {
        get => _value2Maximum;
        private set
        {
            if (_value2Maximum == value) return;
            _value2Maximum = value;
            OnPropertyChanged(nameof(Value2Maximum));
        }
    }

    private ObservableCollection<GeneralStatisticsWithCategory> _statistics;
    /// <summary>
    /// Both flags govern only the first axis; the standard-deviation axis is always rescaled from
    /// the data.
    /// </summary>
    private bool _dynamicminvalues = true;
    private bool _dynamicmaxvalues = true;
    private double _value1Minimum;
    private double _value1Maximum;
    private double _value2Minimum;
    private double _value2Maximum;

    public ViewModelCombinedTrendGraphs()
    {
        InitCommands();
    }

    private void SetDynamicMinMaxValues()
    {
        // An empty or missing collection leaves all four bounds unchanged; unlike the candle
        // graph, they are not reset to 0.
        if (_statistics == null || _statistics.Count == 0) return;
        if (_dynamicminvalues)
        {
            // The first axis is padded around the averages: averages from 10 to 50 give an axis
            // from 9 to 55.
            var min = _statistics.Min(s => s.Avg);
            Value1Minimum = min - 0.1 * System.Math.Abs(min);
        }
        // Min over the nullable StandardDev skips nulls and yields null when all are null, which
        // becomes 0; a lowest deviation of 2 gives 1.8.
        Value2Minimum = 0.9 * (_statistics.Min(s => s.StandardDev) ?? 0);
        if (_dynamicmaxvalues)
        {
            var max = _statistics.Max(s => s.Avg);
            Value1Maximum = max + 0.1 * System.Math.Abs(max);
        }
        // A highest deviation of 5 gives 5.5; no deviations give 0.
        Value2Maximum = 1.1 * (_statistics.Max(s => s.StandardDev) ?? 0);
    } 
    public void LoadCombined(ObservableCollection<GeneralStatisticsWithCategory> statistics, TestResultType resulttype, UnitSettings unitsettings, IMethod currentimethod)
    {
        if (statistics == null) return;
        _statistics = statistics;
        
        CollectionViewValues = CollectionViewSource.GetDefaultView(statistics);
        CollectionViewValues.SortDescriptions.Add(new SortDescription(CategoryProperty, ListSortDirection.Ascending));
        // Sets the global unit settings and result type before any preset value is read, so every
        // label and the limit factor below follow them.
        TestResultUnitSettings.SetUnitSettings(unitsettings);
        TestResultUnitSettings.SetUserUnitforTestResult(resulttype);
        Value1Label = Avg1Label + " " + UnitCurrentTestResultPreset.UnitInBrackets;
        Value1Format = UnitCurrentTestResultPreset.GetLabelFormat();
        Value2Label = StdDevLabel + " " + UnitCurrentTestResultPreset.UnitInBrackets;
        // Both panels share the same number format.
        Value2Format = Value1Format;
        ShowControlLimitsValue1 = Visibility.Collapsed;
        ShowControlLimitsValue2 = Visibility.Collapsed;
        // Resetting the flags lets a reload recompute both ends from the data before the
        // specification limits pin them again.
        _dynamicminvalues = true;
        _dynamicmaxvalues = true;
        SetDynamicMinMaxValues();
        _statistics.CollectionChanged += (s, e) =>
        {
            SetDynamicMinMaxValues();
        };
        // Limits are scaled by the preset factor chosen above.
        MethodSettingsServices.GetMethodControlLimits(currentimethod, resulttype, UnitCurrentTestResultPreset.Factor, out var lsl, out var lcl, out var agl, out var ucl, out var usl);
        ShowControlLimitsValue1 = Visibility.Collapsed;
        // A specification limit fixes that end of the first axis and stops rescaling it on later
        // collection changes.
        if (lsl != null) { Value1Minimum = (double)lsl; _dynamicminvalues = false; }
        if (usl != null) { Value1Maximum = (double)usl; _dynamicmaxvalues = false; }
        // Control limits apply to the first panel only; ShowControlLimitsValue2 stays collapsed.
        if (lcl != null && ucl != null)
        {
            Value1LCL = (double)lcl;
            Value1UCLToLCL = (double)ucl - (double)lcl;
            if (agl != null)
            {
                Value1AGL = (double)agl;
                // 1/400 of the first axis span, computed after any specification limits: an axis
                // from 0 to 40 gives 0.1.
                Value1AGLWidth = (Value1Maximum - Value1Minimum) / 400;
            }
            ShowControlLimitsValue1 = Visibility.Visible;
        } 
    }

    protected override string GetGraphName()
    {
        return Resources.ViewModelCombinedTrendGraphs_GraphName;
    }
    protected override UIElement GetViewForViewModel()
    {
        return _graphEngine.ViewCombinedTrendGraph(this);
    }
}
