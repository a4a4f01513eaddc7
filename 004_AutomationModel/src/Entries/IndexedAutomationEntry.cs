using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using WELRORA.Wpf.MVVM;
using System.Threading.Tasks;
using WELRORA.MoveApi;
using System.Windows;
using System.Globalization;
using AutomationModel.Services;
using AutomationModel.Helpers;
using AutomationModel.ViewModels;
using WELRORA.SharedClasses;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.NuGet.MVVM.Commands;

namespace AutomationModel.Entries
{
    public class IndexedAutomationEntry : INotifyPropertyChanged, IDisposable, IEquatable<IndexedAutomationEntry>
    {
        #region Private variables
        private bool _isSelected;
        private bool _isMultiSelection;
        private bool _fiducialOK;
        private BaseXYVector _absoluteStartPoint;
        private BaseXYVector _absoluteEndPoint;
        private bool _disposed;
        #endregion

        #region private static variables
        /// <summary>
        /// Shared by every instance. It holds the path of the most recently numbered entry, and
        /// SequentialAdd copies each new entry's index from it, so entries must be numbered in tree
        /// order.
        /// </summary>
        private static List<int> _currentindex = new List<int>();

        private List<int> _index = new List<int>();
        #endregion

        #region public properties
        public string Index
        {
            get
            {
                // Joins the path with commas, for example [1,2,3] gives "1,2,3". A null or empty
                // path gives null, and the leading comma is dropped by Substring(1).
                if (_index?.Count > 0)
                {
                    var parameters = new StringBuilder();
                    foreach (var value in _index)
                    {
                        parameters.Append($",{value}");
                    }

                    if (parameters.Length > 1)
                    {
                        return parameters.ToString().Substring(1);
                    }
                }

                return null;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;

                    // Both brushes are derived from selection, so bindings must be told to re-read
                    // them.
                    OnPropertyChanged(nameof(IsSelected));
                    OnPropertyChanged(nameof(BackGroundColor));
                    OnPropertyChanged(nameof(ForeGroundColor));
                }
            }
        }

        public bool IsMultiSelection
        {
            get
            {
                return _isMultiSelection;
            }

            set
            {
                if (_isMultiSelection != value)
                {
                    _isMultiSelection = value;

                    OnPropertyChanged(nameof(IsMultiSelection));
                    OnPropertyChanged(nameof(BackGroundColor));
                    OnPropertyChanged(nameof(ForeGroundColor));
                }
            }
        }

        /// <summary>
        /// Precedence: a parent with FiducialOK colours the entry green (lime when selected), then
        /// any selection gives grey, then a disabled-when-run-from-other-automation entry gives
        /// burlywood. This reads the parent's flag, not the entry's own. An entry without Item
        /// reports that disabled flag as true and so shows burlywood when unselected.
        /// </summary>
        public Brush BackGroundColor
        {
            get
            {
                var container = this.Parent;
                if (container != null && container.FiducialOK)
                {
                    if (this.IsSelected || this.IsMultiSelection)
                    {
                        return Brushes.LimeGreen;
                    }

                    return Brushes.LightGreen;
                }
                else if (this.IsSelected || this.IsMultiSelection)
                {
                    return Brushes.LightGray;
                }
                else if (IsDisabledWhenRunFromOtherAutomation)
                {
                    return Brushes.BurlyWood;
                }

                return Brushes.Transparent;
            }
        }

        public Brush ForeGroundColor
        {
            get
            {
                // A selected entry is always red. An entry in a multi-selection that is not itself
                // selected is white, so it stays readable on the grey background.
                if (this.IsMultiSelection)
                {
                    if (this.IsSelected)
                    {
                        return Brushes.Red;
                    }
                    else
                    {
                        return Brushes.White;
                    }
                }
                else if (this.IsSelected)
                {
                    return Brushes.Red;
                }

                return Brushes.Black;
            }
        }

        public IndexedAutomationEntryContainer Parent { get; set; }
        public AutomationEntry Item { get; set; }

        public bool Expanded
        {
            get
            {
                if (this.Item == null)
                {
                    return false;
                }

                return this.Item.IsExpanded;
            }

            set
            {
                if (this.Item != null)
                {
                    if (this.Item.IsExpanded != value)
                    {
                        this.Item.IsExpanded = value;
                        OnPropertyChanged(nameof(Expanded));
                    }
                }
            }
        }

        public bool IsDisabled
        {
            get
            {
                // An entry without Item counts as disabled, and the setter below then does
                // nothing.
                if (Item == null)
                {
                    return true;
                }
                return Item.IsDisabled;
            }
            set
            {
                if (Item != null && Item.IsDisabled != value)
                {
                    Item.IsDisabled = value;
                    OnPropertyChanged(nameof(IsDisabled));

                    // Only containers have children. Each child's setter propagates again when
                    // that child is a container, which gives the recursion.
                    IndexedAutomationEntryContainer container = this as IndexedAutomationEntryContainer;
                    if (container != null)
                    {
                        PropagateIsDisabled(container, value);
                    }
                }
            }
        }

        public bool IsDisabledWhenRunFromOtherAutomation
        {
            get
            {
                if (Item == null)
                {
                    return true;
                }
                return Item.IsDisabledWhenRunFromOtherAutomation;
            }
            set
            {
                if (Item != null && Item.IsDisabledWhenRunFromOtherAutomation != value)
                {
                    Item.IsDisabledWhenRunFromOtherAutomation = value;
                    OnPropertyChanged(nameof(IsDisabledWhenRunFromOtherAutomation));

                    IndexedAutomationEntryContainer container = this as IndexedAutomationEntryContainer;
                    if (container != null)
                    {
                        PropagateIsDisabledWhenRunFromOtherAutomation(container, value);
                    }
                }
            }
        }

        public bool FiducialOK
        {
            get
            {
                return _fiducialOK;
            }

            set
            {
                if (_fiducialOK != value)
                {
                    _fiducialOK = value;
                    OnPropertyChanged(nameof(FiducialOK));
                    // Children read this flag for their own colour. The propagation below sets
                    // each child's own flag, and that raises the child's BackGroundColor.
                    OnPropertyChanged(nameof(BackGroundColor));

                    IndexedAutomationEntryContainer container = this as IndexedAutomationEntryContainer;
                    if (container != null)
                    {
                        PropagateFiducialOK(container, value);
                    }
                }
            }
        }

        public bool IsMoveUpEnabled
        {
            get
            {
                // Moving up is refused for the first position in its container. For example [1,0]
                // gives false.
                if (Item != null && Parent != null && _index != null && _index.Count > 0 && _index[_index.Count - 1] != 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsMoveDownEnabled
        {
            get
            {
                // Moving down is refused for the last position. For example, with four items in
                // the parent, [2,3] gives false.
                if (Item != null && Parent != null && _index != null && _index.Count > 0 && _index[_index.Count - 1] != Parent.TreeViewContainerItems.Count - 1)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Recursive propagation of IIsDisabled settings
        /// </summary>
        /// <param name="container"></param>
        /// <param name="isDisabled">status of IsDisabled</param>
        private void PropagateIsDisabled(IndexedAutomationEntryContainer container, bool isDisabled)
        {
            // The child setters skip unchanged values. A child that already holds the value
            // therefore does not pass it on to its own children.
            var containerItems = container.ContainerItems;
            if (containerItems == null)
            {
                return;
            }

            foreach (var entry in containerItems)
            {
                entry.IsDisabled = isDisabled;
            }

            return;
        }

        /// <summary>
        /// Recursive propagation of IsDisabledWhenRunFromOtherAutomation settings
        /// </summary>
        /// <param name="container"></param>
        /// <param name="isDisabledWhenRunFromOtherAutomation">status of IsDisabledWhenRunFromOtherAutomation</param>
        private void PropagateIsDisabledWhenRunFromOtherAutomation(IndexedAutomationEntryContainer container, bool isDisabledWhenRunFromOtherAutomation)
        {
            var containerItems = container.ContainerItems;
            if (containerItems == null)
            {
                return;
            }

            foreach (var entry in containerItems)
            {
                entry.IsDisabledWhenRunFromOtherAutomation = isDisabledWhenRunFromOtherAutomation;
            }

            return;
        }

        /// <summary>
        /// Recursive propagation of FiducialOK settings
        /// </summary>
        /// <param name="container"></param>
        /// <param name="fiducialOK">status of FiducialOK</param>
        private void PropagateFiducialOK(IndexedAutomationEntryContainer container, bool fiducialOK)
        {
            var containerItems = container.ContainerItems;
            if (containerItems == null)
            {
                return;
            }

            foreach (var entry in containerItems)
            {
                entry.FiducialOK = fiducialOK;
            }

            return;
        }

        /// <summary>
        /// This property stores the absolute (position in the coordinate system of the substrate map) of the start point of the performed action
        /// </summary>
        public BaseXYVector AbsoluteStartPoint
        {
            get
            {
                return _absoluteStartPoint;
            }

            set
            {
                if (_absoluteStartPoint != value)
                {
                    _absoluteStartPoint = value;
                    OnPropertyChanged(nameof(AbsoluteStartPoint));
                }
            }
        }

        /// <summary>
        /// This property stores the absolute (position in the coordinate system of the substrate map) of the end point of the performed action
        /// </summary>
        public BaseXYVector AbsoluteEndPoint
        {
            get
            {
                return _absoluteEndPoint;
            }

            set
            {
                if (_absoluteEndPoint != value)
                {
                    _absoluteEndPoint = value;
                    OnPropertyChanged(nameof(AbsoluteEndPoint));
                }
            }
        }
        #endregion

        #region constructors
        public IndexedAutomationEntry()
        {
        }

        public IndexedAutomationEntry(int index, int level, AutomationEntry item) : this()
        {
            Item = item;
            this.SequentialAdd(index, level);
        }
        #endregion

        #region private static methods

        /// <summary>
        /// Clear the current index. This is used to start a new index when moving from one container to the next
        /// </summary>
        public static void ClearCurrent()
        {
            _currentindex.Clear();
        }

        /// <summary>
        /// Set the current index that is used when entries are automatically numbered
        /// </summary>
        /// <param name="index"></param>
        public static void SetCurrent(List<int> index)
        {
            // Copies the caller's list, so later changes on either side do not affect the other.
            _currentindex = new List<int>(index);
        }

        /// <summary>
        /// Sets the current index that is used when the Automation entry is automatically numbered based 
        /// on the sequence level (Depth) in the tree view.
        /// </summary>
        /// <param name="index">The index</param>
        /// <param name="level">The level in the current index to insert the value into.</param>
        private static void SetCurrent(int index, int level)
        {
            // Are we starting a new level?
            if (_currentindex.Count == level)
            {
                _currentindex.Add(index);
            }
            else
            {
                // We're not just starting a new level, so delete the levels from end down to the current showing level
                for (int i = _currentindex.Count - 1; i > level; i--)
                {
                    _currentindex.RemoveAt(i);
                }
                _currentindex[level] = index;
            }
        }

        #endregion
        #region public static methods
        /// <summary>
        /// Get the current index that is used when entries are automatically numbered
        /// </summary>
        /// <returns></returns>
        public static List<int> GetCurrent()
        {
            // Returns a copy, so callers cannot change the shared path.
            return _currentindex.ToList();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Refresh the Tree View Item's properties, maps and other view parameters
        /// </summary>
        /// <returns>An awaitable task</returns>
        public virtual async Task RefreshAsync()
        {
            var entry = this.Item;
            if (entry != null)
            {
                Utils.ClearReportProgress();

                // PrepareAsync may switch the sensor or show the detect-surface warning. False
                // stops the refresh without a message here.
                if (await this.PrepareAsync(true).ConfigureAwait(false))
                {
                    entry.SetRunAutomationMessage($"{this.Index}, Refresh {entry}");
                    entry.Refresh(this);
                    entry.SetRunAutomationMessage($"{this.Index}, Performed refresh {entry}");
                }
            }
        }

        /// <summary>
        /// Get the current run settings for the item
        /// </summary>
        /// <returns>The current run settings. null if the item waas not found.</returns>
        public RunSettings GetActiveRunSettings()
        {
            var entry = this.Item;
            return entry?.GetActiveRunSettings();
        }

        /// <summary>
        /// Take an action using the item's properties
        /// </summary>
        /// <returns>An awaitable task</returns>
        public virtual async Task ActionAsync()
        {
            var entry = this.Item;
            if (entry != null)
            {
                Utils.ClearReportProgress();

                if (await this.PrepareAsync(true).ConfigureAwait(false))
                {
                    entry.SetRunAutomationMessage($"{this.Index}, Action '{entry}'");

                    // Clear the fiducials found in our containers, as we may be about to update them
                    FindFiducialHelpers.ClearFiducialOKForAllContainers(this.Parent, null);

                    // The combined fiducials entry acts on its parent container's image processing
                    // rather than on itself, so Parent must be set.
                    if (this.Item is ExecuteCombinedFiducialsEntry)
                    {
                        var tester = entry.GetTester();
                        var runSettings = entry.GetActiveRunSettings();
                        await TesterServices.WrapAroundSpreadAsync(tester, runSettings,
                            () => Parent.ExecuteImageProcessingAsync(Parent.Item is MatrixEntry, true,
                                ((ExecuteCombinedFiducialsEntry)Item).IncludeSubContainers, true, false)).
                            ConfigureAwait(false);

                        runSettings.CleanupFiducialMonitorWindow();
                        runSettings.CleanupImageProcessWindow();
                    }
                    else
                    {
                        await entry.ActionAsync(this).ConfigureAwait(false);
                    }

                    // update to highlight found fiducials
                    FindFiducialHelpers.UpdateFiducialOKForAllContainers(this.Parent);

                    entry.SetRunAutomationMessage($"{this.Index}, Performed action '{entry}'");
                }
            }
        }


        /// <summary>
        /// Move to the item's position and view port
        /// </summary>
        /// <returns>An awaitable task</returns>
        public virtual async Task MoveToAsync()
        {
            var entry = this.Item;
            if (entry != null)
            {
                Utils.ClearReportProgress();

                // Moves without PrepareAsync, so no sensor or detect-surface check is made first.
                await entry.MoveToAsync(this).ConfigureAwait(false);
                entry.SetRunAutomationMessage($"{this.Index}, Performed move to '{entry}'");
            }
        }

        /// <summary>
        /// Execute the item on the machine
        /// </summary>
        /// <param name="runFromOtherAutomation">a bool to indicate if the automation entry is being executed from a
        /// another Automation entry rather than being directly executed.</param>
        /// <param name="useSafeZHeight">Ignored if not set. Only used when checking if the entry needs to be skipped. 
        /// When true, forces the machine to do the detect surface at the safe height. 
        /// Used for example that when executing the detect surface from the automation editor.</param>
        /// <returns>An awaitable task</returns>
        public virtual async Task ExecuteAsync(bool runFromOtherAutomation = false,
            bool useSafeZHeight = false)
        {
            // do we need to execute this node?
            if (ShouldExecute())
            {
                // This branch does not null-check Parent.
                if (this.Item is ExecuteCombinedFiducialsEntry performImageProcessing)
                {
                    var automation = performImageProcessing.GetAutomation();

                    performImageProcessing.SetRunAutomationMessage($"{this.Index}, Execute combined image processing");

                    // Execute this indexed entry's parent container's fiducial entries
                    await Parent.ExecuteImageProcessingAsync(Parent.Item is MatrixEntry,
                        useSafeZHeight, performImageProcessing.IncludeSubContainers, false, true).ConfigureAwait(false);

                    performImageProcessing.SetRunAutomationMessage($"{this.Index}, Performed execute combined image processing");

                    performImageProcessing.SetRunAutomationMessage($"{this.Index}, Execute combined make pictures before test");
                    // Counters are reset both before and after the picture run, so that neither
                    // the picture run nor the following steps start from counts left by the other.
                    automation.ResetSampleDefinitionCounters();
                    await Parent.ExecutePictureRunBeforeTestAsync().ConfigureAwait(false);
                    automation.ResetSampleDefinitionCounters();
                    performImageProcessing.SetRunAutomationMessage($"{this.Index}, Performed execute combined make pictures before test");
                }
                else
                {
                    var entry = this.Item;
                    if (entry != null)
                    {
                        entry.SetRunAutomationMessage($"{this.Index}, Execute '{entry}'");

                        // The entry is still called with the caller's flags. The sensor and
                        // detect-surface checks of PrepareAsync are not made on this path.
                        await entry.SafeExecuteAsync(this, runFromOtherAutomation, useSafeZHeight).ConfigureAwait(false);

                        entry.SetRunAutomationMessage($"{this.Index}, Performed execute '{entry}'");
                    }
                }
            }
        }

        /// <summary>
        /// Check the surface has been touched down, if not warn the operator.
        /// Then check that the current sensor is needed for the operations, if not warn the operator.
        /// </summary>
        /// <param name="checkTouchdown">Check that the surface has been touched down</param>
        /// <returns>A awaitable task</returns>
        public virtual async Task<bool> PrepareAsync(bool checkTouchdown)
        {
            // The sensor is resolved first, so that a mismatched sensor is switched by running its
            // SensorEntry before the detect-surface check.
            bool result = await CheckSensorAsync().ConfigureAwait(false);
            if (result && checkTouchdown)
            {
                // True means the warning has already been shown, so the caller gets false.
                if (CheckDetectSurface())
                {
                    // A warning displayed that a Detect surface required before running the automation.
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// This method is used for automation entries which have not yet been added to the tree view. This allows us
        /// to switch the sensor before adding an automation entry such as a spread without having to add it to the tree view.
        /// </summary>
        /// <param name="entry">The entry</param>
        /// <returns>Task</returns>
        public virtual async Task<bool> PrepareAddorRefreshAsync(AutomationEntry entry)
        {
            // With resolve set to false a mismatch is only reported, and false is returned without
            // switching the sensor.
            bool result = await CheckSensorAsync(entry, false).ConfigureAwait(false);
            if (result)
            {
                // A warning displayed that a Detect surface is required before adding/refreshing the automation.
                return !CheckDetectSurface();
            }
            return result;
        }

        /// <summary>
        /// Returns true if a message is showed to the operator because no detect surface has been performed.
        /// </summary>
        /// <returns>True if we had to warn the user that a detect surface is required, else false.</returns>
        private bool CheckDetectSurface()
        {
            if (DetectSurfaceHelpers.LocateDetectSurfaceBeforeIndexedEntry(this))
            {
                Utils.MessageBoxImpl.MessageBoxShow(ViewModelAutomationCommands.Instance.GetEditorWindow(), Resources.Detect_surface_required, Resources.Detect_surface_warning, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Check if the action needs to be handled by a detect surface sensor, or the current sensor.
        /// </summary>
        /// <param name="entry">The entry</param>
        /// <param name="resolve">true to resolve the sensor assembly issue, else the currently required sensor assembly.</param>
        /// <returns></returns>
        private async Task<bool> CheckSensorAsync(AutomationEntry entry, bool resolve = true)
        {
            // The tester always comes from this entry's Item, even when checking an entry not yet
            // in the tree, so Item must be set. The tester must also implement ICameraControl, or
            // the cast below throws.
            var tester = this.Item.GetTester();
            var currentSensorAssembly = tester.CurrentlyActiveSensorAssembly;
            // When the tool is not in position no sensor check is made.
            if (!((ICameraControl)tester).IsAtToolPosition)
            {
                return true;
            }

            // Only entries that have a position or set a Z height depend on the active sensor.
            if (!(entry is IAutomationEntryWithPosition) && !(entry is IAutomationEntryThatSetsZHeight))
            {
                // The step doesn't require a sensor, so no further checks required.
                return true;
            }

            // With no valid active sensor the step is allowed without comparison.
            if (currentSensorAssembly != null && currentSensorAssembly.IsValid())
            {
                // Now, do we need a sensor switch?

                string targetSO = currentSensorAssembly.GetSensorSerialNumber();
                double targetFR = currentSensorAssembly.GetForceRange();
                Type targetST = currentSensorAssembly.GetSensorType();

                // Get the Sensor used
                var sensorEntry = FindSensorEntry();

                if (sensorEntry != null)
                {
                    bool sensorOK = sensorEntry.PreferredSensorSerialNumber == targetSO;
                    // Force ranges are compared for exact equality.
                    bool forceRangeOK = sensorEntry.ForceRange == targetFR;
                    bool sensorTypeOK = sensorEntry.SensorType == targetST;

                    if (!sensorOK || !forceRangeOK || !sensorTypeOK)
                    {
                        if (resolve)
                        {
                            // Switches by executing the controlling SensorEntry at safe Z height,
                            // not as run from another automation. True is then returned without
                            // checking again.
                            await sensorEntry.SafeExecuteAsync(this, false, true).ConfigureAwait(false);
                        }
                        else
                        {
                            // report the error
                            List<string> list = new List<string>();

                            if (!sensorOK)
                            {
                                list.Add("Expected s/n = '" + sensorEntry.PreferredSensorSerialNumber + "'");
                            }

                            if (!forceRangeOK)
                            {
                                // InvariantCulture keeps the decimal point fixed whatever the
                                // operator's locale.
                                list.Add(string.Format(CultureInfo.InvariantCulture, "Expected force range = {0:F0} [N] (= {1:F2} [kgf])", sensorEntry.ForceRange, sensorEntry.ForceRange / SiUnitsBase.NewtonPerKilogramForce));
                            }

                            if (!sensorTypeOK)
                            {
                                list.Add("Sensor is of a different type");
                            }

                            ViewModelAutomationCommands.Instance.HandleAutomationEditorErrorMessage("The currently selected sensor (s/n '" + targetSO + "') is not the sensor (" + string.Join(". ", list) + ") required for this step. Just change to the sensor required and try again", "Add automation entry error");
                            return false;
                        }
                    }

                }
            }
            return true;
        }


        /// <summary>
        /// Check if the action needs to be handled by a detect surface sensor, or the current sensor.
        /// </summary>
        /// <returns></returns>
        private Task<bool> CheckSensorAsync()
        {
            return CheckSensorAsync(this.Item, true);
        }

        /// <summary>
        /// Locate the sensor selection entry that controls the sensor for this task.
        /// </summary>
        /// <returns>null if not found, else the entry</returns>
        private SensorEntry FindSensorEntry()
        {
            // Searches backwards from this position in the parent container, then continues in the
            // enclosing containers. The index must not be empty.
            var index = this.GetIndex();

            int indexValue = index[index.Count - 1];
            SensorEntry result = null;

            if (this.Item is SensorEntry)
            {
                // We're the sensor entry
                result = this.Item as SensorEntry;
                return result;
            }

            // Nested entries start one position earlier unless at position 0 or 1. For example
            // [1,4] scans positions 3 to 0, and [1,1] scans 1 to 0.
            if (index.Count > 1)
            {
                // Search in the parent container

                if (indexValue > 1)
                {
                    indexValue--;
                }

                for (int i = indexValue; i >= 0; i--)
                {
                    var item = Parent.ContainerItems[i];
                    // An exact type match, so subclasses of SensorEntry are passed over here but
                    // accepted by the top-level scan below.
                    if (item.Item.GetType() == typeof(SensorEntry))
                    {
                        result = item.Item as SensorEntry;
                        break;
                    }
                }

                if (result == null)
                {
                    // Parent is itself an indexed entry, so the search continues from the
                    // container's own position.
                    return Parent.FindSensorEntry();
                }

                return result;
            }

            // A top-level entry at position 0 has nothing before it and gets null.
            if (indexValue > 0)
            {
                // look in the parent container

                for (int i = indexValue; i >= 0; i--)
                {
                    var item = Parent.ContainerItems[i];
                    if (item.Item is SensorEntry temp)
                    {
                        result = temp;
                        break;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// The TreeViewItem's new index
        /// </summary>
        /// <param name="newIndex">The item's new index</param>
        public void UpdateIndex(int newIndex)
        {
            // Only the last level changes. For example [1,2] with 5 gives "1,5". Entries without
            // an index are ignored.
            if (this._index == null || this._index.Count == 0)
            {
                return;
            }

            this._index[this._index.Count - 1] = newIndex;
            OnPropertyChanged(nameof(Index));
        }

        /// <summary>
        /// The TreeViewItem's new index
        /// </summary>
        /// <param name="newIndex">The item's new index</param>
        public void UpdateContainerIndex(int newIndex, int level)
        {
            // Entries with fewer than two levels are left unchanged. The level must be below the
            // index length, or the indexer throws.
            if (this._index == null || this._index.Count < 2)
            {
                return;
            }

            this._index[level] = newIndex;
            OnPropertyChanged(nameof(Index));
        }

        /// <summary>
        /// Sequentially adds a number to the current works plan index and make it the current Work Plan Index of the work plan tree node being added
        /// </summary>
        /// <param name="index">The number to sequentially add.</param>
        /// <param name="level">The level in the current index to insert the value into</param>
        public void SequentialAdd(int index, int level)
        {
            // We are creating the _index for the first time
            SetCurrent(index, level);
            // Copied so that later numbering, which changes the shared path, does not alter this
            // entry's index.
            _index = new List<int>(_currentindex);
            OnPropertyChanged(nameof(Index));
        }

        public List<int> GetIndex()
        {
            return _index?.ToList();
        }
        #endregion

        /// <summary>
        /// Get the index from which the automation starts
        /// </summary>
        /// <returns>The automation start index</returns>
        public virtual string GetAutomationStartIndex()
        {
            // Non-container entries delegate to their container, so Parent must be set.
            return Parent.GetAutomationStartIndex();
        }

        /// <summary>
        /// Count the number of entries that the item could execute
        /// </summary>
        /// <returns>The number of entries that this item will execute</returns>
        public virtual int CountEntries()
        {
            // Skipped entries contribute nothing to the count.
            if (!ShouldExecute())
            {
                return 0;
            }

            return Item.CountEntries();
        }

        /// <summary>
        /// Gets all leaf nodes from our children
        /// </summary>
        /// <returns>All our child leaf nodes</returns>
        public virtual List<IndexedAutomationEntry> GetAutomationEntries()
        {
            return Parent.GetAutomationEntries();
        }

        /// <summary>
        /// Gets all leaf nodes.
        /// </summary>
        /// <returns>All our child leaf nodes</returns>
        /// <remarks>Same as GetLeafNodes for a container.</remarks>
        public virtual List<IndexedAutomationEntry> GetSubEntries()
        {
            return new List<IndexedAutomationEntry>() { this };
        }

        /// <summary>
        /// Should the node be included when generating the run strip to run onto the machine.
        /// Always true for supporting nodes, but may false if we've asked for an expert run and this test step should not be included, for example, contact pad refresh when using an existing contact pad definition.
        /// </summary>
        /// <returns>
        /// true = it should be executed on the tester (it is part of a run strip)
        /// false = not to be execute (generated for expert mode when certain post steps are not run)
        /// </returns>
        public virtual bool ShouldExecute()
        {
            AutomationEntry automationEntry = Item;

            // Supporting entries always need to be done.
            if (
                automationEntry is OffsetEntry ||
                automationEntry is NullEntry ||
                automationEntry is AutoHookEntry ||
                automationEntry is LowerLimitEntry ||
                automationEntry is ClearLowerLimitEntry ||
                automationEntry is ResetMethodEntry ||
                automationEntry is CameraSettingsEntry ||
                automationEntry is ControlLightSourcesEntry ||
                automationEntry is LeadframeSelectLeadframeType
                )
            {
                // Supporting entries return before the start-index comparison, so they run even
                // when they lie before the start index.
                return true; // ResetMethodEntry added so check always runs, camera settings always need to be run
            }

            // Fix for sorting the index string.
            string indexstr = PaddedIndex(Index);

            string startindex = PaddedIndex(GetAutomationStartIndex());

            // Entries at or after the start index always run. For example "1,3" against start
            // "1,2" passes. An empty padded string sorts below every non-empty one, and two empty
            // strings compare equal, which also passes.
            if (string.Compare(indexstr, startindex) >= 0)
            {
                return true;
            }

            // The fiducial node will only be executed if an executed entry uses it.
            if (Item is SetFiducialEntry)
            {
                // A SetFiducialEntry before the start index runs only if an executing
                // UseFiducialEntry resolves its fiducial by name to this very entry. This calls
                // ShouldExecute on the other entries, so those results depend on each other.
                return GetAutomationEntries().Any(e =>
                    e.Item is UseFiducialEntry use && e.ShouldExecute() && use.GetParent().GetFiducial(use.Name) == Item);
            }

            if (this.Item is SensorEntry)
            {
                // We want to execute a sensor entry if we're before the automation start index and it is the last one before where we want to start the current work order entry.
                return GetAutomationEntries().Where(e => string.Compare(PaddedIndex(e.Index), startindex) <= 0).
                                              Where(e=>e.Item is SensorEntry).
                                              All(e => string.Compare(PaddedIndex(e.Index), indexstr) <= 0);
            }


            if (this.Item is DetectSurfaceEntry)
            {
                // We want to execute a detect surface entry if we're before the automation start index and it is the last one before where we want to start the current work order entry.
                return GetAutomationEntries().Where(e => string.Compare(PaddedIndex(e.Index), startindex) <= 0).
                                              Where(e => e.Item is DetectSurfaceEntry).
                                              All(e => string.Compare(PaddedIndex(e.Index), indexstr) <= 0);
            }

            if (this.Item is ExecuteCombinedFiducialsEntry)
            {
                // Runs only when at least one executing SetFiducialEntry is flagged
                // ExecuteAtStart.
                return GetAutomationEntries().Any(e =>
                    e.Item is SetFiducialEntry fiducial && e.ShouldExecute() && fiducial.ExecuteAtStart);
            }

            // Any other entry before the start index is skipped.
            return false;
        }

        /// <summary>
        /// Used to re-arrange a numerical string so a lexigraphical sort sorts using it as a numerical string.
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns>The index, with each number delimited by a comma, replaced with an 8 digit length zero padded number, also delimited by a comma.</returns>
        private string PaddedIndex(string index)
        {
            try
            {
                // Rewrites each comma-separated number as eight zero-padded digits, so that a
                // plain string comparison orders indexes numerically. For example "2,10" becomes
                // "00000002,00000010" and sorts after "00000002,00000009", whereas unpadded "2,10"
                // sorts before "2,9". A null index or a non-numeric part throws, and the catch
                // then returns an empty string.
                return string.Join(",", index.Split(',').Select(int.Parse).Select(v => v.ToString("D8")).ToList());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Pause the work plan if requested to do so.
        /// </summary>
        public void PauseIfRequested()
        {
            Item?.PauseIfRequested();
        }

        /// <summary>
        /// Checks if this <see cref="IndexedAutomationEntry"/> object is equal to another
        /// </summary>
        /// <param name="other">Another <see cref="IndexedAutomationEntry"/> object</param>
        /// <returns>True if the objects are equal, otherwise False</returns>
        public bool Equals(IndexedAutomationEntry other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality depends on the Index string alone, so two entries without an index are
            // equal.
            if (this.Index != other.Index)
            {
                return false;
            }

            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        public override string ToString()
        {
            // Returns null for an entry that has no index.
            return Index;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // After disposal Item is null, so IsDisabled reports true and refresh, action,
                // move and execute do nothing.
                Parent = null;
                Item = null;
            }

            _disposed = true;
        }
    }
}
