using System;
using System.Collections.Generic;
using System.Linq;

using WELRORA.SPCModel;
using WELRORA.Wpf.MVVM;
using WELRORA.MeasurementResultStats;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;

using StatisticsSpcAware = WELRORA.StatisticsSpcAware;

using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Contains the trends and statistics graphs that are available in SPC
    /// </summary>
    public class ViewModelTrendStatistics : WELRORA.Wpf.MVVM.ViewModelBase
    {
        /// <summary>
        /// Both provider references come from SPCModel in the parameterless constructor and may be
        /// null; GraphEngine and SetUnit guard with "?.".
        /// </summary>
        protected ISPCDataProviderInterface _spcdataproviderinterface;
        protected ISPCDataProviderSettings _spcdataprovidersettings;

        /// <summary>
        /// Systems to decide, if the sample trends, grading trends etc. are active currently
        /// The graph area and its statistics are are visible only if their respective boolean is true and user is allowed to see them
        /// </summary>
        private bool _showSampleTrends;
        private bool _showGradingTrends;
        private bool _showGroupingTrends;
        private bool _showCombinedTrends;
        private UnitSettings _unitsettings;
        /// <summary>
        /// Setting this through the property also resets the remembered grading histogram settings.
        /// </summary>
        private IMethod _currentMethodSetting;

        #region Graph Engine
        public IGraphEngine GraphEngine
        {
            get
            {
                // Null when no provider settings exist; every graph builder then returns null and
                // no chart is shown.
                return _spcdataprovidersettings?.GraphEngine;
            }
        }
        #endregion

        #region AOI overview options

        /// <summary>
        /// True if the current method setting is an AOI method
        /// </summary>
        public bool ShowAOIOverviewOptions
        {
            get
            {
                // Raised again from the CurrentMethodSetting setter, so the view refreshes
                // whenever the method changes.
                return CurrentMethodSetting is IMethodAOI;
            }
        }
        #endregion

        #region Test Screen

        /// <summary>
        /// Current method settings
        /// </summary>
        public IMethod CurrentMethodSetting
        {
            get
            {
                return _currentMethodSetting;
            }
            set
            {
                // No equality check: assigning the same method still raises both notifications and
                // resets the grading histogram settings.
                _currentMethodSetting = value;

                OnPropertyChanged("CurrentMethodSetting");
                OnPropertyChanged("ShowAOIOverviewOptions");

                // Remembered grading histogram settings belong to one method, so they are cleared
                // whenever the method is replaced.
                ViewModelGradingHistogram.ResetRememberGradingHistogramSettings();
            }
        }

        /// <summary>
        /// Currently selected test result type defined as enum
        /// </summary>
        public TestResultType SelectedTestResultType
        {
            get
            {
                // The selection lives in a shared singleton, so every view model reading it sees
                // the same result type.
                return ResultTypeSelectorSingleton.Instance.SelectedTestResultType;
            }
            set
            {
                // Only a real change runs the chain below; setting the same type does not rebuild
                // units or graphs.
                if (ResultTypeSelectorSingleton.Instance.SelectedTestResultType != value)
                {
                    ResultTypeSelectorSingleton.Instance.SelectedTestResultType = value;
                    OnPropertyChanged("SelectedTestResultType");

                    // The unit must follow the new type before the statistics and graphs read it
                    // for labels.
                    SetUnit();

                    // The statistics view model is switched to the new type before the graphs are
                    // rebuilt from its data.
                    VMMeasurementStatistics.SetResultType(ResultTypeSelectorSingleton.Instance.SelectedTestResultType);
                    ViewModelGradingHistogram.ResetRememberGradingHistogramSettings();

                    //Call this to update the current grid of results and the shown data
                    //The method updates only the areas that are currently shown
                    UpdateAnyActiveStatisticsOrGraphAreas();
                } 
            }
        }

        /// <summary>
        /// Starts with the global preset's bracketed unit until SetUnit replaces it.
        /// </summary>
        private string _testResultUnitInBrackets = WELRORA.UtilsManaged.UnitForcePreset.UnitInBrackets;
        public string TestResultUnitInBrackets
        {
            get
            {
                return _testResultUnitInBrackets;
            }
            set
            {
                if (_testResultUnitInBrackets != value)
                {
                    _testResultUnitInBrackets = value;
                    OnPropertyChanged("TestResultUnitInBrackets");
                }
            }
        }

        public ObservableCollection<TestResultDefinition> AvailableTestResultDefinitions { get; } = new ObservableCollection<TestResultDefinition>();

        /// <summary>
        /// Show the sample trend candle graph
        /// </summary>
        public bool ShowSampleTrends
        {
            get
            {
                return _showSampleTrends;                
            }
            set
            {
                // No equality check: setting the same value still rebuilds both graphs.
                _showSampleTrends = value;
                OnPropertyChanged("ShowSampleTrends");

                //Update the graph and the additional area automatically with the finally selected data range
                SamplesTrendCandleGraph = SetSamplesTrendCandleGraph();
                SampleStatsHistogram = SetSampleStatsHistogram();

                //If the graph area was switched ON, we store it for the case the user starts/ends in another tab before
                if (value)
                {
                    // Only switching on is stored; switching off does not change the stored tab.
                    StoreMostRecentlyUsedTestScreenTab("ShowSampleTrends");
                }
            }
        }

        /// <summary>
        /// Show Grading trends contains also the paretogram that shows the results with grading values
        /// </summary>
        public bool ShowGradingTrends
        {
            get
            {
                return _showGradingTrends;                
            }
            set
            {
                // No equality check: setting the same value still rebuilds both grading graphs.
                _showGradingTrends = value;
                OnPropertyChanged("ShowGradingTrends");

                //Update the graphs and the additional area automatically with the finally selected data range
                GradingParetogram = SetGradingParetogram();
                GradingTrendCandleGraph = SetGradingTrendCandleGraph();

                //If the graph area was switched ON, we store it for the case the user starts/ends in another tab before
                if (value)
                {
                    StoreMostRecentlyUsedTestScreenTab("ShowGradingTrends");
                }
            }
        }

        /// <summary>
        /// Show the grouping trend candle graph
        /// </summary>
        public bool ShowGroupingTrends
        {
            get
            {
                return _showGroupingTrends;
            }
            set
            {
                // No equality check: setting the same value still rebuilds both grouping graphs.
                _showGroupingTrends = value;
                OnPropertyChanged("ShowGroupingTrends");

                //Update the histogram and the additional area automatically with the finally selected data range
                GroupingStatsHistogram = SetGroupingStatsHistogram();
                GroupingTrendCandleGraph = SetGroupingTrendCandleGraph();

                //If the graph area was switched ON, we store it for the case the user starts/ends in another tab before
                if (value)
                {
                    StoreMostRecentlyUsedTestScreenTab("ShowGroupingTrends");
                }
            }
        }

        /// <summary>
        /// Show the combined trend histogram
        /// </summary>
        public bool ShowCombinedTrends
        {
            get
            {
                return _showCombinedTrends;
            }
            set
            {
                // No equality check: setting the same value still rebuilds the combined graph.
                _showCombinedTrends = value;
                OnPropertyChanged("ShowCombinedTrends");

                //Update the graphs and the additional area automatically with the finally selected data range
                CombinedTrendGraph = SetCombinedTrendGraph();

                //If the graph area was switched ON, we store it for the case the user starts/ends in another tab before
                if (value)
                {
                    StoreMostRecentlyUsedTestScreenTab("ShowCombinedTrends");
                }
            }
        }

        /// <summary>
        /// The user has the opportunity to see a sortable list of the samples and other statistics when he/she open this area 
        /// </summary>
        private bool _showMeasurementStatistics = true;
        /// <summary>
        /// Starts true, and setting it rebuilds no graph; only the tab is stored when it is
        /// switched on.
        /// </summary>
        public bool ShowMeasurementStatistics
        {
            get
            {
                return _showMeasurementStatistics;
            }
            set
            {
                _showMeasurementStatistics = value;
                OnPropertyChanged("ShowMeasurementStatistics");

                if (value)
                {
                    StoreMostRecentlyUsedTestScreenTab("ShowMeasurementStatistics");
                }
            }
        }

        /// <summary>
        /// All statisitics are shown or just the current day
        /// </summary>
        public virtual bool AllSamples { get; set; } = true;

        #region Member and Associations of this ViewModel to other ViewModels

        /// <summary>
        /// Settings and computed statistics
        /// </summary>
        public ViewModelMeasurementStatistics VMMeasurementStatistics { get; } = new ViewModelMeasurementStatistics();

        #endregion
        #region Dynamic Data Handling of Current Results

        /// <summary>
        /// Basic histogram of all measurements statistics (beyond samples and groups)
        /// </summary>
        private UIElement _allMeasurementsHistogram = null;
        public UIElement AllMeasurementsHistogram
        {
            get
            {
                return _allMeasurementsHistogram;
            }
            set
            {
                _allMeasurementsHistogram = value;

                OnPropertyChanged("AllMeasurementsHistogram");
            }
        }

        /// <summary>
        /// Histogram of sample statistics
        /// </summary>
        private UIElement _sampleStatsHistogram = null;
        public UIElement SampleStatsHistogram
        {
            get
            {
                return _sampleStatsHistogram;
            }
            set
            {
                _sampleStatsHistogram = value;

                OnPropertyChanged("SampleStatsHistogram");
            }
        }

        /// <summary>
        /// Trend graph of sample statistics created as candle graph
        /// </summary>
        private UIElement _sampleTrendsHistogram = null;
        public UIElement SamplesTrendCandleGraph
        {
            get
            {
                return _sampleTrendsHistogram;
            }
            set
            {
                _sampleTrendsHistogram = value;

                OnPropertyChanged("SamplesTrendCandleGraph");
            }
        }

        /// <summary>
        /// Histogram of Grading statistics
        /// </summary>
        private UIElement _gradingParetogram = null;
        public UIElement GradingParetogram
        {
            get
            {
                return _gradingParetogram;
            }
            set
            {
                _gradingParetogram = value;

                OnPropertyChanged("GradingParetogram");
            }
        }

        /// <summary>
        /// Trend graph of grading statistics created as candle graph
        /// </summary>
        private UIElement _gradingTrendCandleGraph = null;
        public UIElement GradingTrendCandleGraph
        {
            get
            {
                return _gradingTrendCandleGraph;
            }
            set
            {
                _gradingTrendCandleGraph = value;

                OnPropertyChanged("GradingTrendCandleGraph");
            }
        }


        /// <summary>
        /// Trend graph of grouping statistics created as candle graph
        /// </summary>
        private UIElement _groupingStatsHistogram = null;
        public UIElement GroupingStatsHistogram
        {
            get
            {
                return _groupingStatsHistogram;
            }
            set
            {
                _groupingStatsHistogram = value;

                OnPropertyChanged("GroupingStatsHistogram");
            }
        }

        /// <summary>
        /// Trend graph of grouping statistics created as candle graph
        /// </summary>
        private UIElement _groupingTrendsHistogram = null;
        public UIElement GroupingTrendCandleGraph
        {
            get
            {
                return _groupingTrendsHistogram;
            }
            set
            {
                _groupingTrendsHistogram = value;

                OnPropertyChanged("GroupingTrendCandleGraph");
            }
        }


        /// <summary>
        /// Trend graph of combined trend statistics create as combined plot graph
        /// </summary>
        private UIElement _combinedTrendGraph = null;
        public UIElement CombinedTrendGraph
        {
            get
            {
                return _combinedTrendGraph;
            }
            set
            {
                _combinedTrendGraph = value;

                OnPropertyChanged("CombinedTrendGraph");
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// This list copies the measurement grading from current data commands 
        /// and is used to handle the grading banding and coloring function in the house
        /// </summary>
        private List<Tuple<double, string>> _measurementgradings = new List<Tuple<double, string>>();

        #region Commands from button, etc...
      
        /// <summary>
        /// Commands
        /// </summary>
        public ICommand SelectRowCommand { get; protected set; }
        public ICommand SyncSelectionWithScrollbarPositionCommand { get; protected set; }

        #endregion Commands

        #region Setup

        public ViewModelTrendStatistics()
        {
            // Commands are set up before the providers are fetched; this class's InitCommands does
            // nothing.
            InitCommands();

            _spcdataproviderinterface = SPCModel.GetSPCDataProviderInterface();
            _spcdataprovidersettings = SPCModel.GetSPCDataProviderSettings();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so commands and providers are in place before
        /// the steps below.
        /// </summary>
        public ViewModelTrendStatistics(
            MeasurementResultStatistics resultstatistics, 
            IMethod method, TestResultType resulttype, 
            UnitSettings unitsettings, 
            List<Tuple<double, string>> measurementgradings) : this()
        {
            // The caller's list is kept by reference, not copied.
            _measurementgradings = measurementgradings;
            
            if (unitsettings != null)
            {
                _unitsettings = unitsettings;
                // The given settings are published globally first, but SetUnit then replaces the
                // field with the current user's settings.
                WELRORA.CondorSigma.TestResultUnitSettings.SetUnitSettings(_unitsettings);
                SetUnit();
            }

            if (method != null)
            {
                // Null or empty definitions leave the available list unchanged.
                if (method.TestResultDefinitions?.Count > 0)
                {
                    UpdateTestResultDefinitions(method.TestResultDefinitions);
                }
            }
            
            // Runs before the statistics are loaded, so any graph rebuild it starts still works on
            // the previous data.
            SelectedTestResultType = resulttype;
            
            VMMeasurementStatistics.SetMeasurementResultStatistics(resultstatistics);
            // Set again here because the setter skips everything when the type equals the
            // singleton's current selection.
            VMMeasurementStatistics.SetResultType(SelectedTestResultType);
        }

        public override void InitCommands()
        {
        }
        #endregion

        /// <summary>
        /// Merges by TestResultType: new types are added, existing ones keep their object but take
        /// SPCParameters, Description and FilterResult. Entries are never removed.
        /// </summary>
        internal void UpdateTestResultDefinitions(List<TestResultDefinition> testResultDefinitions)
        {
            if (testResultDefinitions?.Count > 0)
            {
                foreach (var testResultDefinition in testResultDefinitions)
                {
                    // With duplicate types in the input, the last entry's values win because the
                    // first one added is updated afterwards.
                    var availableTestResultDefinition = AvailableTestResultDefinitions.FirstOrDefault(t => t.TestResultType == testResultDefinition.TestResultType);
                    if (availableTestResultDefinition == null)
                    {
                        AvailableTestResultDefinitions.Add(testResultDefinition);
                    }
                    else
                    {
                        availableTestResultDefinition.SPCParameters = testResultDefinition.SPCParameters;
                        availableTestResultDefinition.Description = testResultDefinition.Description;
                        availableTestResultDefinition.FilterResult = testResultDefinition.FilterResult;
                    }
                }
            }
        }

        /// <summary>
        /// Unit setting to be instantiated for unit and decimal formatting
        /// </summary>
        protected void SetUnit()
        {
            // Replaces any settings passed in with the current user's; null when no user is logged
            // in.
            _unitsettings = _spcdataprovidersettings?.CurrentUser?.UserUnitSettings;
            TestResultUnitSettings.SetUserUnitforTestResult(SelectedTestResultType);
            TestResultUnitInBrackets = UnitCurrentTestResultPreset.UnitInBrackets;
            // The bracketed unit is also copied to the singleton so other views share the label.
            ResultTypeSelectorSingleton.Instance.TestResultUnitInBrackets = TestResultUnitInBrackets;
        }

        #region Histogram Graphing Methods

        /// <summary>
        /// Sets the histogram (sample stats) on the graph (only if ShowSampleTrends is true)
        /// </summary>
        /// <returns></returns>
        private UIElement SetSampleStatsHistogram()
        {
            //Don't do it if it's not shown
            if (!this.ShowSampleTrends || GraphEngine == null)
                return null;

            //Access sample statistics
            var sampleStats = VMMeasurementStatistics?.SampleStats;

            //Check if they are available and fill data
            if (sampleStats == null || sampleStats.Count == 0)
                return null;

            ViewModelHistogram histogramViewModel = new ViewModelHistogram();
            // Sample statistics are only read once the list is known to be non-empty; an empty
            // list yields no chart.
            histogramViewModel.LoadStatisticsHistogram(sampleStats);

            return GraphEngine.ViewHistogram(histogramViewModel);
        }

        /// <summary>
        /// Sets the candle trend graph (sample candle trend graph) on the graph (only if ShowSampleTrends is true)
        /// </summary>
        /// <returns></returns>
        private UIElement SetSamplesTrendCandleGraph()
        {
            //Don't do it if it's not shown
            if (!this.ShowSampleTrends || GraphEngine == null)
                return null;

            //Check if they are available and fill data
            if ((VMMeasurementStatistics?.SampleStats?.Count ?? 0) == 0)
                return null;

            var viewModel = new ViewModelCandleTrendGraph();
            viewModel.LoadStatistics(VMMeasurementStatistics.SampleStats, "Sample nr", false, SelectedTestResultType, _unitsettings, CurrentMethodSetting);

            return GraphEngine.ViewCandleTrendGraph(viewModel);
        }

        /// <summary>
        /// Sets the paretogram (graph of results in bars assorted by gradings) on the graph (only if ShowGradingTrends is true)
        /// </summary>
        /// <returns></returns>
        private UIElement SetGradingParetogram()
        {
            //Don't do it if it's not shown
            if (!ShowGradingTrends || GraphEngine == null)
                return null;

            //Access sample statistics
            var gradingStats = VMMeasurementStatistics?.GradingStats;

            //Check if they are available and fill data
            if (gradingStats == null || gradingStats.Count == 0)
                return null;

            ViewModelParetogram paretogramViewModel = new ViewModelParetogram();
            paretogramViewModel.LoadParetogram(gradingStats);

            return GraphEngine.ViewParetogram(paretogramViewModel);
        }

        /// <summary>
        /// Sets the candle trend graph (grading candle trend graph) on the graph (only if ShowGradingTrends is true)
        /// </summary>
        /// <returns></returns>
        private UIElement SetGradingTrendCandleGraph()
        {
            //Don't do it if it's not shown
            if (!this.ShowGradingTrends || GraphEngine == null)
                return null;

            // Unlike the other builders, there is no empty check; GradingStats is passed on as it
            // is, even if null or empty.
            ViewModelCandleTrendGraph viewModel = new ViewModelCandleTrendGraph();
            // Passing true here marks the grading case, the only trend graph built with this flag
            // set.
            viewModel.LoadStatistics(VMMeasurementStatistics.GradingStats, "Grading", true, SelectedTestResultType, _unitsettings, CurrentMethodSetting);

            return GraphEngine.ViewCandleTrendGraph(viewModel);
        }


        /// <summary>
        /// Sets the histogram (group stats) on the graph (only if ShowGroupingTrends is true)
        /// </summary>
        /// <returns></returns>
        private UIElement SetGroupingStatsHistogram()
        {
            //Don't do it if it's not shown
            if (!this.ShowGroupingTrends || GraphEngine == null)
                return null;

            //Access sample statistics
            var groupStats = VMMeasurementStatistics?.GroupStats;

            //Check if they are available and fill data
            if (groupStats == null || groupStats.Count == 0)
                return null;

            ViewModelHistogram histogramViewModel = new ViewModelHistogram();
            histogramViewModel.LoadStatisticsHistogram(groupStats);

            return GraphEngine.ViewHistogram(histogramViewModel);
        }

        /// <summary>
        /// Sets the candle trend graph (group candle trend graph) on the graph (only if ShowGroupingTrends is true)
        /// </summary>
        /// <returns></returns>
        private UIElement SetGroupingTrendCandleGraph()
        {
            //Don't do it if it's not shown
            if (!this.ShowGroupingTrends || !VMMeasurementStatistics.ShowGroupStats || GraphEngine == null)
                return null;

            //Check if they are available and fill data
            if ((VMMeasurementStatistics?.GroupStats?.Count ?? 0) == 0)
                return null;

            var viewModel = new ViewModelCandleTrendGraph();
            viewModel.LoadStatistics(VMMeasurementStatistics.GroupStats, "Group name", false, SelectedTestResultType, _unitsettings, CurrentMethodSetting);

            return GraphEngine.ViewCandleTrendGraph(viewModel);
        }


        /// <summary>
        /// Sets the candle trend graph (combined candle trend graph) on the graph (only if ShowCombinedTrends is true)
        /// </summary>
        /// <returns></returns>
        private UIElement SetCombinedTrendGraph()
        {
            //Don't do it if it's not shown
            if (!this.ShowCombinedTrends || GraphEngine == null)
                return null;

            //Check if they are available and fill data
            if ((VMMeasurementStatistics?.SampleStats?.Count ?? 0) == 0)
                return null;

            var viewModel = new ViewModelCombinedTrendGraphs();

            // The combined graph is built from sample statistics only, with the same empty rule as
            // the sample trend.
            viewModel.LoadCombined(VMMeasurementStatistics.SampleStats, SelectedTestResultType, _unitsettings, CurrentMethodSetting);

            return GraphEngine.ViewCombinedTrendGraph(viewModel);
        }

        #endregion

        #region Update the Graph with distinction from UoM Graph

        /// <summary>
        /// If there's at least one graph area active, they should be updated at this time if something has changed in the current selection
        /// </summary>
        protected virtual void UpdateAnyActiveStatisticsOrGraphAreas()
        {            
            // The unit is refreshed before any graph is rebuilt, because the trend graphs take the
            // unit settings.
            SetUnit();
            if (this.ShowSampleTrends)
            {
                SampleStatsHistogram = SetSampleStatsHistogram();
                SamplesTrendCandleGraph = SetSamplesTrendCandleGraph();
            }

            if (this.ShowGradingTrends)
            {
                GradingTrendCandleGraph = SetGradingTrendCandleGraph();
                GradingParetogram = SetGradingParetogram();                
            }

            if (this.ShowGroupingTrends)
            {
                
                GroupingTrendCandleGraph = SetGroupingTrendCandleGraph();
                GroupingStatsHistogram = SetGroupingStatsHistogram();
                
            }

            if (this.ShowCombinedTrends)
            {
                CombinedTrendGraph = SetCombinedTrendGraph();
            }
        }

        /// <summary>
        /// Does nothing here; derived classes override it to remember the last opened tab.
        /// </summary>
        protected virtual void StoreMostRecentlyUsedTestScreenTab(string tab)
        {
        }

        #endregion
    }

    /// <summary>
    /// Lists the user groups the current user may filter by, excluding the user's own group.
    /// </summary>
    public class ViewModelUserGroupSelection
    {
        public ObservableCollection<UserGroupSelection> UserGroupSelection { get; set; }

        public ViewModelUserGroupSelection(ISPCContainsFilteredForUserGroup spcgroupfilter)
        {
            ISPCDataProviderInterface spcdataproviderinterface = SPCModel.GetSPCDataProviderInterface();

            // The name is read before the null checks; a null name is still passed to the user
            // lookup.
            string username = SPCModel.GetSPCDataProviderSettings()?.CurrentUser?.Name;
            // On an early return UserGroupSelection stays null, which SaveUserGroupSelection
            // treats as nothing to save.
            if (spcgroupfilter == null || spcdataproviderinterface == null) return;

            ISPCUsers CurrentUser = spcdataproviderinterface.TryGetSPCUserFromUserName(username);

            // Fill a list to show the available groups that the user can select from
            UserGroupSelection = new ObservableCollection<UserGroupSelection>();
            var allUserGroups = spcdataproviderinterface.GetAllSPCUserGroups(spcgroupfilter);
            if (allUserGroups != null && allUserGroups.Count > 0)
            {
                foreach (ISPCUserGroups userGroup in allUserGroups)
                {
                    // Only add the user groups to the list that differ from the user's own group
                    if (CurrentUser?.GroupNr != userGroup.UserGroupNr)
                    {
                        // A group shown as enabled is one not yet filtered; the checkbox stores
                        // the inverse of Filtered.
                        UserGroupSelection.Add(new UserGroupSelection() { SPCUserGroup = userGroup, Enabled = !userGroup.Filtered });
                    }
                }
            }
        }

        public void SaveUserGroupSelection(ISPCContainsFilteredForUserGroup spcgroupfilter)
        {
            ISPCDataProviderInterface spcdataproviderinterface = SPCModel.GetSPCDataProviderInterface();
            // With an empty or missing list nothing is saved and the filter flag keeps its old
            // value.
            if (spcdataproviderinterface == null || this.UserGroupSelection == null || this.UserGroupSelection.Count < 1) return;

            bool filtered = false;
            foreach (UserGroupSelection userGroupSelection in UserGroupSelection)
            {
                spcdataproviderinterface.SaveUserGroupSelection(spcgroupfilter, userGroupSelection.SPCUserGroup, userGroupSelection.Enabled);
                // The flag is set if any single group is disabled; with all groups enabled it ends
                // up false.
                filtered = filtered || !(userGroupSelection.Enabled);
            }
            // Assumes spcgroupfilter is not null; only the provider and the list are checked
            // above.
            spcgroupfilter.FilteredForUserGroup = filtered;

        }
    }
}
