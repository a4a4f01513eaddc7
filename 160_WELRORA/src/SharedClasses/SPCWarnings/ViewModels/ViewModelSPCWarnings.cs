/*
 * Backs the SPC warnings dialog. Each warning of an SPCWarnings collection is wrapped in a
 * decorator, and every add, remove and reset of the decorator list is mirrored back onto that
 * collection by a CollectionChanged handler. SyncViewModelSPCWarningsWithMethod compares the
 * warnings and the offered test types with the method's test result definitions. It drops whatever
 * the method no longer has and appends new types. It runs in the constructor and again whenever
 * the view loads. AddWarning and DeleteWarning edit only the decorator list, and their effects
 * reach the underlying collection through the same handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Collections.Specialized;

namespace WELRORA.SharedClasses.SPCWarnings.ViewModels
{

    /// <summary>
    /// Main viewmodel for ViewSPCWarnings xaml dialog.
    /// Keeps the warnings of the SPC warnings collection in sync with the test result definitions of the method:
    /// warnings whose test type is not available in the method are removed, and the available test types follow the method.
    /// </summary>
    public class ViewModelSPCWarnings : SimpleINotifyPropertyChangedImplementation
    {
        #region members

        /// <summary>
        /// Test types offered for selection, kept equal to the method's definitions by the sync.
        /// Entries that survive keep their place, and new ones are appended in definition order.
        /// </summary>
        ObservableCollection<TestResultType> _availableTestTypes = new ObservableCollection<TestResultType>();

        /// <summary>
        /// Enum value arrays, filled on first read and then cached.
        /// </summary>
        Array _availableStatisticsTypes;
        Array _availableComparers;
        Array _availableActions;

        ViewModelSPCWarningDecorator _selectedWarning;

        IMethod _method;
        #endregion Members

        #region public properties

        public ObservableCollection<TestResultType> AvailableTestTypes
        {
            get
            {
                return _availableTestTypes;
            }
            set
            {
                // Null is ignored, so the backing list is always non-null.
                if (value  != null)
                {
                    _availableTestTypes = value;
                    OnPropertyChanged("AvailableTestTypes");
                }
            }
        }

        public Array AvailableStatisticsTypes
        {
            get
            {
                if (_availableStatisticsTypes == null)
                    _availableStatisticsTypes = Enum.GetValues(typeof(StatisticsType));
                return _availableStatisticsTypes;
            }
        }

        public Array AvailableComparers
        {
            get
            {
                if (_availableComparers == null)
                    _availableComparers = Enum.GetValues(typeof(ENComparers));
                return _availableComparers;
            }
        }

        public Array AvailableActions
        {
            get
            {
                if (_availableActions == null)
                    _availableActions = Enum.GetValues(typeof(ENActions));
                return _availableActions;
            }
        }

        public ObservableCollection<ViewModelSPCWarningDecorator> Warnings { get; } = new ObservableCollection<ViewModelSPCWarningDecorator>();


        public ViewModelSPCWarningDecorator SelectedWarning
        {
            get
            {
                return _selectedWarning;
            }
            set
            {
                // Assigning null clears the selection.
                if (value == null)
                {
                    if (_selectedWarning != null)
                    {
                        _selectedWarning = null;
                        OnPropertyChanged("SelectedWarning");
                    }
                }
                else
                {
                    // Compared with the decorator's Equals, so choosing another decorator that
                    // wraps an equal warning raises no notification.
                    if (!value.Equals(_selectedWarning))
                    {
                        _selectedWarning = value;
                        OnPropertyChanged("SelectedWarning");
                    }
                }
            }
        }

        /// <summary>
        /// The mirroring handler reads this property each time it runs, so assigning another
        /// collection redirects later changes to it.
        /// </summary>
        public CondorSigma.SPCWarnings SPC_Warnings { get; set; }
        #endregion Public properties


        List<TestResultDefinition> TestResultDefinitions { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_spc_Warnings">spc warnings collection, a mandatory argument</param>
        /// <param name="method">method, a mandatory argument, test result definition collection is in</param>
        public ViewModelSPCWarnings(CondorSigma.SPCWarnings _spc_Warnings, IMethod method)
        {
            // May be null; the sync then leaves warnings and test types untouched and only sets
            // the selection.
            _method = method;

            // Prepare Warnings (decorator) and link collection changed.
            PrepareWarningsAndLinkCollectionChanged(_spc_Warnings);

            // Update other lists and selected warning, before raise events for GUI.
            SyncViewModelSPCWarningsWithMethod();
        }

        /// <summary>
        /// Runs before the first sync, so any warning the sync removes is also removed from
        /// SPC_Warnings through the handler attached here.
        /// </summary>
        void PrepareWarningsAndLinkCollectionChanged(CondorSigma.SPCWarnings _spc_Warnings)
        {
            //Clear and add warnings as decorator on base warning's
            SPC_Warnings = _spc_Warnings;
            // Cleared before the handler is attached, so this Clear does not empty
            // SPC_Warnings.Warnings.
            Warnings.Clear();

            foreach (SPCWarning warning in SPC_Warnings.Warnings)
            {
                Warnings.Add(new ViewModelSPCWarningDecorator(warning, UnitForcePreset.Culture));
            }

            // Specific use, do not include in same collection subscription, there are individual properties in decorator.
            // Collection change subscribe for sync.
            Warnings.CollectionChanged +=
                (s, e) =>
                {
                    // Mirrors changes by index, so both lists keep the same order as long as they
                    // start equal. For example, adding a decorator at position 2 inserts its
                    // warning at position 2 of SPC_Warnings.Warnings.
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            SPC_Warnings.Warnings.Insert(e.NewStartingIndex + i, (e.NewItems[i] as ViewModelSPCWarningDecorator).GetSPCWarningFromDecorator());
                        }
                    }
                    else if (e.Action == NotifyCollectionChangedAction.Remove)
                        SPC_Warnings.Warnings.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                    else if (e.Action == NotifyCollectionChangedAction.Reset)
                        SPC_Warnings.Warnings.Clear();
                };

        }

        List<int> IndexesOfUnavailableWarnings(List<TestResultDefinition> definitions)
        {
            // A warning is unavailable when no definition has its test result type.
            var unavailablewarnings = Warnings.Where(w => !definitions.Any(d => d.TestResultType == w.TestResultType));
            if (unavailablewarnings != null && unavailablewarnings.Count() > 0)
            {                
                List<int> indexes = new List<int>();                
                foreach(var warning in unavailablewarnings)
                {
                    Trace.WriteLine(string.Format("Test type {0} for warning not available. Warning named '{1}' will be removed!", warning.TestResultType, warning.WarningName));

                    // IndexOf uses the decorator's Equals, so the index found is that of the first
                    // entry wrapping an equal warning.
                    indexes.Add(Warnings.IndexOf(warning));
                }
                // Descending order lets the caller use RemoveAt without shifting the indexes still
                // to come. With indexes 1 and 3, removing 3 first leaves 1 valid, whereas removing
                // 1 first would move the old 3 to position 2.
                indexes.Sort();
                indexes.Reverse();
                return indexes;
            }                        

            // Null, not an empty list, means there is nothing to remove.
            return null;
        }

        List<int> IndexesOfUnavailableTestTypes(List<TestResultDefinition> definitions)
        {
            var types = AvailableTestTypes.Where(t => !definitions.Any(d => d.TestResultType == t));
            if (types != null && types.Count() > 0)
            {
                List<int> indexes = new List<int>();
                foreach (TestResultType t in types.ToList())
                {
                    indexes.Add(AvailableTestTypes.IndexOf(t));
                }
                // Sorted in descending order for the same RemoveAt reason as the warning indexes.
                indexes.Sort();
                indexes.Reverse();
                return indexes;
            }
            return null;
        }

        /// <summary>
        /// Can be run again at any time; it ends by selecting the last warning, or no warning when
        /// the list is empty.
        /// </summary>
        public void SyncViewModelSPCWarningsWithMethod()
        {
            // Check and correct AvailableTestTypes            
            if (_method != null)
            {
                List<TestResultDefinition> defs = _method.TestResultDefinitions;
                if (defs != null)
                {
                    // An empty definition list clears both lists. Clearing Warnings raises Reset,
                    // which also empties SPC_Warnings.Warnings.
                    if (defs.Count == 0)
                    {
                        AvailableTestTypes.Clear();
                        Warnings.Clear();
                    }
                    else
                    {
                        // Warnings available does not have the TestType? If so, remove them.
                        List<int> indexestoremovewarnings = IndexesOfUnavailableWarnings(defs);
                        // Each RemoveAt raises Remove, so the matching warning also leaves
                        // SPC_Warnings.Warnings.
                        if (indexestoremovewarnings != null)
                            foreach (int index in indexestoremovewarnings)
                                Warnings.RemoveAt(index);

                        // Available TestTypes not availeble in method?
                        List<int> indexestoremovetesttypes = IndexesOfUnavailableTestTypes(defs);
                        if (indexestoremovetesttypes != null)
                            foreach (int index in indexestoremovetesttypes)
                                AvailableTestTypes.RemoveAt(index);

                        // Adds the method's types not yet offered, skipping duplicates among the
                        // definitions.
                        foreach (TestResultDefinition t in defs)
                        {
                            if (!AvailableTestTypes.Contains(t.TestResultType))
                                AvailableTestTypes.Add(t.TestResultType);
                        }
                    }
                }                
            }//~if (_method != null)

            // Check selected Warning.
            SelectedWarning = Warnings?.LastOrDefault();
        }

        public void AddWarning()
        {
            // The default name counts from the current size: with two warnings, the new one is
            // named "Warning 3". Names can repeat after deletions.
            ViewModelSPCWarningDecorator vm = new ViewModelSPCWarningDecorator(new SPCWarning { WarningName = string.Format("Warning {0}", Warnings.Count + 1) }, UnitForcePreset.Culture);
            // Appending raises Add, which inserts the new warning at the end of
            // SPC_Warnings.Warnings.
            Warnings.Add(vm);
            SelectedWarning = vm;
        }

        public void DeleteWarning()
        {
            if (SelectedWarning == null)
                return;

            // Asks for a Yes/No confirmation with No as the default; any answer but Yes leaves the
            // list unchanged.
            if (Utils.MessageBoxImpl.MessageBoxShow(string.Format(Resources.ViewModelSPCWarnings_DeleteWarning, SelectedWarning.WarningName), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No)
                == System.Windows.MessageBoxResult.Yes)
            {
                // Remove matches through the decorator's Equals and raises Remove, which drops the
                // warning from SPC_Warnings.Warnings; the last remaining warning is then selected.
                Warnings.Remove(SelectedWarning);
                SelectedWarning = Warnings.LastOrDefault();
            }
        }
    }
}
