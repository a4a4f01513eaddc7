/*
 * Prepares a box-and-whisker trend chart of per-category statistics for a graph view.
 * LoadStatistics wraps the statistics in a sorted collection view and names the item properties
 * the chart binds to. It reads the axis label and number format from the current test-result unit
 * preset and fetches the method's control limits. The value axis starts from the data range padded
 * by SetDynamicMinMaxValues, and that padding reruns on every collection change. A lower or upper
 * specification limit pins its end of the axis and stops later rescaling of that end.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using WELRORA.StatisticsSpcAware;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;
using WELRORA.UtilsManaged;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.SPCModel.Services;

namespace WELRORA.SPCModel.ViewModels;

public sealed class ViewModelCandleTrendGraph : ViewModelBaseGraph, ICandleTrendGraphViewModel
{
    //Properties---------------------------------------------------------------------------------------------------------
    public ICollectionView CollectionViewValues { get; private set; }
    /// <summary>
    /// Property path for the category axis and sort key: "Category.CategoryName" for grading
    /// statistics, otherwise "Category".
    /// </summary>
    public string CategoryProperty { get; private set; }
    /// <summary>
    /// The whisker ends bind to "SafeMax" and "SafeMin", while SetDynamicMinMaxValues scales the
    /// axis from Max and Min.
    /// </summary>
    public string MaxProperty { get; private set; }
    public string FirstQuartileProperty { get; private set; }
    public string ThirdQuartileProperty { get; private set; }
    public string MinProperty { get; private set; }
    public string AvgProperty { get; private set; }
    public string MedianProperty { get; private set; }
    public string CategoryLabel { get; private set; }
    public string ValueLabel { get; private set; }
    public string ValueFormat { get; private set; }
    public string CandleLabel => Resources.ViewModelCandleTrendGraph_Box;
    public string AvgLabel => Resources.ViewModelCandleTrendGraph_Avg;
    public string RangeLabel => Resources.ViewModelCandleTrendGraph_Range;
    public string MedianLabel => Resources.ViewModelCandleTrendGraph_Median;
    public Visibility ShowControlLimits { get; private set; }
    public double ValueLCL { get; private set; }
    /// <summary>
    /// Height of the control band rather than its upper edge, so the view can stack it on ValueLCL:
    /// LCL 2 and UCL 8 give 6.
    /// </summary>
    public double ValueUCLToLCL { get; private set; }
    public double ValueAGL { get; private set; }
    /// <summary>
    /// Thickness of the AGL line as 1/400 of the axis span: an axis from 0 to 200 gives 0.5.
    /// </summary>
    public double ValueAGLWidth { get; private set; }

    /// <summary>
    /// Only the two axis bounds raise change notifications, and only when the value differs; the
    /// other properties are set without notification.
    /// </summary>
    public double ValueMinimum
    {
        get => _valueMinimum;
        private set
        {
            if (_valueMinimum == value) return;
            _valueMinimum = value;
            OnPropertyChanged(nameof(ValueMinimum));
        }
    }
    public double ValueMaximum
    {
        get => _valueMaximum;
        private set
        {
            if (_valueMaximum == value) return;
            _valueMaximum = value;
            OnPropertyChanged(nameof(ValueMaximum));
        }
    }
    private ObservableCollection<GeneralStatisticsWithCategory> _statistics;
    /// <summary>
    /// True while the lower bound follows the data; LoadStatistics clears it when the method has a
    /// lower specification limit, which then stays the minimum.
    /// </summary>
    private bool _dynamicMinValues = true;
    private bool _dynamicMaxValues = true;
    private double _valueMinimum;
    private double _valueMaximum;

    public ViewModelCandleTrendGraph()
    {
        InitCommands();
    }

    /// <summary>
    /// Pads the axis 10% around the data: mins of 5 and maxes of 20 give an axis from 4.5 to 22.
    /// Each end is rescaled only while it is dynamic, so a fixed limit is kept.
    /// </summary>
    private void SetDynamicMinMaxValues()
    {
        if (!_dynamicMinValues && !_dynamicMaxValues) return;
        // Dynamic ends drop to 0 first, so an empty or missing collection leaves them at 0 rather
        // than at stale values.
        if (_dynamicMinValues) ValueMinimum = 0;
        if (_dynamicMaxValues) ValueMaximum = 0;
        if (_statistics == null || _statistics.Count == 0) return;
        var min = _statistics.Min(s => s.Min);
        var max = _statistics.Max(s => s.Max);
        // Math.Abs keeps the padding outward for negative data: a lowest Min of -10 gives -11.
        if (_dynamicMinValues) ValueMinimum = min - 0.1 * Math.Abs(min);
        if (_dynamicMaxValues) ValueMaximum = max + 0.1 * Math.Abs(max);
    }
    public void LoadStatistics(ObservableCollection<GeneralStatisticsWithCategory> statistics, string categorylabel, bool gradingstatistics,  TestResultType resulttype, UnitSettings unitsettings, IMethod currentimethod)
    {
        // A null collection leaves every property as it was.
        if (statistics == null) return;
        _statistics = statistics;

        // The default view is shared by all bindings to this collection's default view, so the
        // sort added here applies to them too.
        CollectionViewValues = CollectionViewSource.GetDefaultView(statistics);
        if (gradingstatistics)
        {
            const string categoryproperty = "Category.CategoryName";
            CollectionViewValues.SortDescriptions.Add(new SortDescription(categoryproperty, ListSortDirection.Ascending));
            CategoryProperty = categoryproperty;
        }
        else
        {
            const string categoryproperty = "Category";
            CollectionViewValues.SortDescriptions.Add(new SortDescription(categoryproperty, ListSortDirection.Ascending));
            CategoryProperty = categoryproperty;

        }
        MinProperty = "SafeMin";
        MaxProperty = "SafeMax";
        FirstQuartileProperty = "FirstQuartile";
        ThirdQuartileProperty = "ThirdQuartile";
        AvgProperty = "Avg";
        MedianProperty = "Median";
        CategoryLabel = categorylabel;
        // Runs before the limits are fetched, so specification limits below overwrite the
        // data-derived bounds.
        SetDynamicMinMaxValues();
        // Captures resulttype, so each change restores this graph's test-result type as the
        // current one if another graph switched it, then recomputes the dynamic bounds.
        _statistics.CollectionChanged += (s, e) =>
        {
            if (resulttype != TestResultUnitSettings.GetCurrentTestresultType())
                TestResultUnitSettings.SetUserUnitforTestResult(resulttype);
            SetDynamicMinMaxValues();
        };
        // Label and format come from whichever unit preset is current at this point; this method
        // does not set the unit settings itself.
        ValueLabel = UnitCurrentTestResultPreset.UnitInBrackets;
        ValueFormat = UnitCurrentTestResultPreset.GetLabelFormat();

        // Limits are scaled by the unit preset factor so they match the displayed unit.
        MethodSettingsServices.GetMethodControlLimits(currentimethod, resulttype, UnitCurrentTestResultPreset.Factor, out var lsl, out var lcl, out var agl, out var ucl, out var usl);
        ShowControlLimits = Visibility.Collapsed;
        // A specification limit becomes a fixed axis end and clears its dynamic flag, so later
        // collection changes no longer move that end.
        if (lsl != null) { ValueMinimum = (double)lsl; _dynamicMinValues = false; }
        if (usl != null) { ValueMaximum = (double)usl; _dynamicMaxValues = false; }
        // The band needs both LCL and UCL; the AGL line is optional inside it, and without both
        // the limits stay hidden.
        if (lcl != null && ucl != null)
        {
            ValueLCL = (double) lcl;
            ValueUCLToLCL = (double) ucl - (double) lcl;
            if (agl != null)
            {
                ValueAGL = (double) agl;
                // Uses the bounds after the specification limits are applied, so a pinned axis
                // sets the line width.
                ValueAGLWidth = (ValueMaximum - ValueMinimum) / 400;
            }
            ShowControlLimits = Visibility.Visible;
        } 
    }

    protected override UIElement GetViewForViewModel()
    {
        return _graphEngine.ViewCandleTrendGraph(this);
    }

    protected override string GetGraphName()
    {
        // The name is picked by substring of the category label, tested in the order Sample,
        // Grading, Group; a null or unmatched label gives an empty name.
        if (CategoryLabel?.Contains("Sample") ?? false) return Resources.SampleStatisticsTrendGraph;
        if (CategoryLabel?.Contains("Grading") ?? false) return Resources.GradingStatisticsTrendGraph;
        return CategoryLabel?.Contains("Group") ?? false ? Resources.GroupingStatisticsTrendGraph : "";
    }
}
