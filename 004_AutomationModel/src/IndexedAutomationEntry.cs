/*
 * Wraps an AutomationEntry with a hierarchical path, selection and expansion state for display,
 * and runs the entry's refresh, action, move and execute steps with a progress message before and
 * after each. Paths come from one static running path shared by all instances: each SequentialAdd
 * updates it at a given level and keeps a copy, so entries must be created in tree order for their
 * paths to follow. Refresh, Action and MoveTo first call Prepare, which checks that the mounted
 * sensor matches the nearest preceding SensorEntry, found in the Parent container's items or
 * further up, and then prepares the Parent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.ComponentModel;
using AutomationModellingTemplates;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using AutomationModel.Services;

namespace AutomationModel
{
    /// <summary>
    /// Equality uses the comma-joined path alone, so the wrapped Item and the selection state play
    /// no part in it.
    /// </summary>
    public class IndexedAutomationEntry : INotifyPropertyChanged, IEquatable<IndexedAutomationEntry>
    {
        /// <summary>
        /// Path of the most recently added entry, shared by every instance; each element is the
        /// index at that depth, e.g. [1,5,4] is item 4 under item 5 under item 1.
        /// </summary>
        static List<int> _currentindex = new List<int>();
        /// <summary>
        /// This entry's own copy of the path, fixed when SequentialAdd runs; the copy keeps later
        /// changes to the shared path from altering it.
        /// </summary>
        List<int> _index = new List<int>();
        /// <summary>
        /// Leaves the path empty, so Index is null until SequentialAdd is called.
        /// </summary>
        public IndexedAutomationEntry() { }
        /// <summary>
        /// Advances the shared path at the given level and takes this entry's copy of it, so
        /// construction order decides the path.
        /// </summary>
        public IndexedAutomationEntry(int index, int level, AutomationEntry item) : this()
        {
            Item = item;
            SequentialAdd(index, level);
        }
        public static void ClearCurrent()
        {
            // After this the next SequentialAdd must use level 0, which appends the first element.
            _currentindex.Clear();
        }
        public static void SetCurrent(List<int> index)
        {
            // Takes a copy so later SequentialAdd calls leave the caller's list unchanged; lets
            // numbering resume under an existing path.
            _currentindex = new List<int>(index);
        }
        /// <summary>
        /// Writes index at depth level and drops everything deeper; expects level to be at most the
        /// current depth. Example: from [1,2,3], level 1 with index 5 removes the 3 and writes
        /// [1,5]; from [1,5], level 2 with index 4 appends to give [1,5,4].
        /// </summary>
        private static void SetCurrent(int index, int level)
        {
            if (_currentindex.Count == level)
            {
                _currentindex.Add(index);
            }
            else
            {
                for (int i = _currentindex.Count - 1; i > level; i--)
                {
                    _currentindex.RemoveAt(i);
                }
                _currentindex[level] = index;
            }
        }
        public static List<int> GetCurrent()
        {
            // Returns a copy, so callers cannot change the shared path through it.
            return _currentindex.ToList();
        }

        /// <summary>
        /// Joins the path with commas, e.g. [1,5,4] gives "1,5,4"; an empty path gives null, which
        /// ToString and Equals also see.
        /// </summary>
        public string Index
        {
            get
            {
                if ((_index?.Count ?? 0) > 0)
                {
                    System.Text.StringBuilder builder = new StringBuilder();
                    foreach (var index in _index)
                    {
                        builder.Append(string.Format(",{0}",index));
                    }
                    if (builder.Length > 1)
                    {
                        // Drops the leading comma that was added before the first element.
                        return builder.ToString().Substring(1);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Prepare runs first, so a mismatched sensor is corrected by running its SensorEntry
        /// before the item is refreshed.
        /// </summary>
        public virtual void Refresh()
        {
            var item = Item;
            if (item != null)
            {
                Utils.ClearReportProgress();
                Prepare(true);
                item.SetRunAutomationMessage(string.Format("{0}, Refresh {1}", Index, item.ToString()));
                item.Refresh();
                item.SetRunAutomationMessage(string.Format("{0}, Performed refresh {1}", Index, item.ToString()));
            }
        }
        public RunSettings GetActiveRunSettings()
        {
            return Item?.GetActiveRunSettings();
        }
        public virtual void Action()
        {
            var item = Item;

            if (item != null)
            {
                Utils.ClearReportProgress();               
                Prepare(true);
                item.SetRunAutomationMessage(string.Format("{0}, Action {1}", Index, item.ToString()));
                // A combined fiducials entry does not act by itself: the Parent container runs
                // image processing inside the tester's stage position and spread handling, using
                // the entry's IncludeSubContainers choice.
                if (Item is ExecuteCombinedFiducialsEntry)
                {
                    var tester = item.GetTester();
                    var runsettings = item.GetActiveRunSettings();
                    TesterServices.WrapAroundStagePositionAndSpread(tester, runsettings, true, () => { Parent.ExecuteImageProcessing(true, false, (Item as ExecuteCombinedFiducialsEntry).IncludeSubContainers, false); });
                    //Cleanup module processing windows if they are open
                    runsettings.CleanupFiducialMonitorWindow();
                    runsettings.CleanupImageProcessWindow();
                }
                else
                {
                    item.Action();
                }
                item.SetRunAutomationMessage(string.Format("{0}, Performed action {1}", Index, item.ToString()));
                
            }
        }
        public virtual void MoveTo()
        {
            var item = Item; 

            if (item != null)
            {
                Utils.ClearReportProgress();
                Prepare(true);
                item.SetRunAutomationMessage(string.Format("{0}, Move to {1}", Index, item.ToString()));
                item.MoveTo();
                item.SetRunAutomationMessage(string.Format("{0}, Performed move to {1}", Index, item.ToString()));
            }
        }

        /// <summary>
        /// Unlike Refresh, Action and MoveTo, this neither clears progress nor calls Prepare, so no
        /// sensor check happens here; with a null Item nothing runs.
        /// </summary>
        public virtual void Execute(bool safeZHeight = false)
        {
            if (Item is ExecuteCombinedFiducialsEntry)
            {
                var item = Item as ExecuteCombinedFiducialsEntry;
                item.SetRunAutomationMessage(string.Format("{0}, Execute combined image processing", Index));
                Parent.ExecuteImageProcessing(safeZHeight, false, item.IncludeSubContainers, true);
                item.SetRunAutomationMessage(string.Format("{0}, Performed execute combined image processing", Index));
            }
            else
            {
                var item = Item;

                if (item != null)
                {
                    item.SetRunAutomationMessage(string.Format("{0}, Execute {1}", Index, item.ToString()));
                    item.SafeExecute(safeZHeight);
                    item.SetRunAutomationMessage(string.Format("{0}, Performed execute {1}", Index, item.ToString()));
                }
            }
        }
        /// <summary>
        /// Resolving mode: a mismatched sensor is corrected by running the found SensorEntry, then
        /// the Parent prepares with checkTouchdown passed on.
        /// </summary>
        public virtual void Prepare(Boolean checkTouchdown)
        {
            CheckSensor();
            Parent.Prepare(checkTouchdown);
        }
        /// <summary>
        /// Checks the entry about to be added or refreshed rather than Item, in non-resolving mode,
        /// so a wrong sensor raises RunAutomationException instead of being changed; otherwise the
        /// Parent prepares with touchdown checking.
        /// </summary>
        public virtual void PrepareAddorRefresh(AutomationEntry entry)
        {
            CheckSensor(entry, false);
            Parent.Prepare(true);
        }
        /// <summary>
        /// Tester, camera and run settings come from Item even when another entry is checked.
        /// Nothing is checked unless the tester is at its tool position and the entry has a
        /// position or sets a Z height; an invalid camera or no SensorEntry found also skips it. A
        /// mismatch in serial number, force range or sensor type either runs the SensorEntry with
        /// safe Z height or, when resolve is false, stores the message in the run settings and
        /// throws.
        /// </summary>
        void CheckSensor(AutomationEntry entry, bool resolve = true)
        {
            var tester = Item.GetTester();

            var camera = tester.CurrentlyActiveSensorAssembly;
            var runSettings = Item.GetActiveRunSettings();

            if (!tester.IsAtToolPosition)
                return;

            if (!(entry is IAutomationEntryWithPosition) && !(entry is IAutomationEntryThatSetsZHeight))
                return;

            if (camera.IsValid())
            {
                var sn = camera.GetSensorSerialNumber();
                var force = camera.GetForceRange();
                var type = camera.GetSensorType();

                var se = FindSensorEntry();
                if (se != null)
                {
                    if ((se.PreferredSensorSerialNumber != sn) || (se.ForceRange != force) || (se.SensorType != type))
                    {
                        if (resolve)
                            se.SafeExecute(true);
                        else
                        {
                            var message = string.Format("Sensor with {0} is not the required sensor. Please change to the required sensor before adding a position or performing a refresh", sn);
                            runSettings.RunAutomationMessage = message;
                            throw new RunAutomationException(message, AutomationApplicationErrors.NoValidSensor);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Checks Item itself in resolving mode.
        /// </summary>
        void CheckSensor()
        {
            CheckSensor(Item);
        }

        /// <summary>
        /// Uses the last path element as a position in Parent.ContainerItems and scans backwards
        /// from it. In the scans only items whose exact type is SensorEntry match, while an Item
        /// that is or derives from SensorEntry is returned at once.
        /// </summary>
        SensorEntry FindSensorEntry()
        {
            var index = GetIndex();
            var sensorindex = index[index.Count - 1];
            SensorEntry se = null;
            if (Item is SensorEntry)
            {
                se = Item as SensorEntry;
                return se;
            }
            // Nested case: path [2,3] sets sensorindex to 2 and scans ContainerItems[2], [1], [0];
            // path [2,1] keeps 1 and scans [1], [0]. With no match the search continues in the
            // Parent.
            if (index.Count > 1)
            {
                if (sensorindex > 1) //Before this object, there are children.
                    sensorindex--; //The preceeding container is downstream of this container. So go for the previous item.
                //Look at preceeding items until a sensor entry is found - the same level for which the check is requested was not found.
                for (int i = sensorindex; i >= 0; i--)
                {
                    var iae = Parent.ContainerItems[i];
                    if (iae.Item.GetType() == typeof(SensorEntry))
                    {
                        se = iae.Item as SensorEntry;
                        break;
                    }
                }
                if (se == null)
                {
                    //If sensor is not found at the same level, go up the hierarchy until it is found.
                    return Parent.FindSensorEntry();
                }
                else
                    return se;
            }
            else
            {
                //If only one level is present. use the current level and above to find the SensorEntry.
                if (sensorindex > 0) //Before this object, there are children.
                { 
                    for (int i = sensorindex; i >= 0; i--)
                    {
                        var iae = Parent.ContainerItems[i];
                        if (iae.Item.GetType() == typeof(SensorEntry))
                        {
                            se = iae.Item as SensorEntry;
                            break;
                        }
                    }
                }
            }
            // Null here means no SensorEntry precedes a top-level entry, and CheckSensor then
            // skips the comparison.
            return se;
        }
        /// <summary>
        /// The shared path must already have at least level elements, since SetCurrent writes into
        /// it; Index listeners are told only after the copy is taken.
        /// </summary>
        public void SequentialAdd(int index, int level)
        {
            SetCurrent(index,level);
            _index = new List<int>(_currentindex);//clone an object to preserve identity
            OnPropertyChanged("Index");
        }

        /// <summary>
        /// Returns a clone of the index array for safety.
        /// </summary>
        /// <returns></returns>
        public List<int> GetIndex()
        {
            return _index?.ToList();
        }

        bool _isSelected;

        /// <summary>
        /// Also raises changes for both brush properties, which depend on selection.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("BackGroundColor");
                    OnPropertyChanged("ForeGroundColor");
                }
            }
        }
        bool _isMultiSelection;
        public bool IsMultiSelection
        {
            get { return _isMultiSelection; }
            set
            {
                if (_isMultiSelection != value)
                {
                    _isMultiSelection = value;
                    OnPropertyChanged("IsMultiSelection");
                    OnPropertyChanged("BackGroundColor");
                    OnPropertyChanged("ForeGroundColor");
                }
            }
        }
        /// <summary>
        /// Light gray behind an entry that is selected or multi-selected, otherwise transparent.
        /// </summary>
        public System.Windows.Media.Brush BackGroundColor
        {
            get 
            {
                if (IsSelected || IsMultiSelection)
                    return Brushes.LightGray;
                else
                    return Brushes.Transparent;
            }
        }

        /// <summary>
        /// A selected entry is red in either mode; an unselected entry is white while
        /// multi-selected and black otherwise.
        /// </summary>
        public System.Windows.Media.Brush ForeGroundColor
        {
            get
            {
                if (IsMultiSelection)
                {
                    if (IsSelected)
                        return Brushes.Red;
                    else
                        return Brushes.White;
                }
                else
                {
                    if (IsSelected)
                        return Brushes.Red;
                    else
                        return Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Stored on Item rather than here, so it follows the wrapped entry; with no Item it reads
        /// false and writes are ignored.
        /// </summary>
        public bool Expanded
        {
            get
            {
                return (Item != null && Item.IsExpanded);
            }
            set
            {
                if (Item != null && Item.IsExpanded != value)
                {
                    Item.IsExpanded = value;
                    OnPropertyChanged("Expanded");
                }
            }
        }

        public IndexedAutomationEntryContainer Parent { get; set; }
        public AutomationEntry Item { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call here passes the name explicitly, which lets one setter also announce the
        /// dependent brush properties.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            // Returns null when no path has been assigned.
            return Index;
        }

        /// <summary>
        /// Compares only the path strings, so two entries at the same path are equal whatever their
        /// Items, and two entries whose paths are both empty are equal too.
        /// </summary>
        public bool Equals(IndexedAutomationEntry other)
        {
            if (other == null)
                return false;
            if (Index != other.Index)
                return false;
            return true;
        }
    }
}
