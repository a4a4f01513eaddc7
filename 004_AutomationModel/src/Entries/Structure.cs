/*
 * Defines the base node of an automation entry tree and a container type that adds a name and a
 * description. Each AutomationEntry holds a Parent container and passes most queries up to it: run
 * settings, fiducials, patterns, matrices, names, messages and pause state. As a result, the top
 * of the chain answers them. Property notifications on an entry also call Parent.ChildHasChanged,
 * so edits propagate upward. SafeExecuteAsync is the guarded way to run an entry: it checks the
 * disabled flags, calls the overridable ExecuteAsync, and turns resolvable exceptions into an
 * error dialog whose choice means retry, skip or stop. SetParent must run before the forwarding
 * members that dereference Parent without a null check.
 */
namespace AutomationModel.Entries
{
    /// <summary>
    /// Container with a name and a description; unlike the flags on AutomationEntry, these setters
    /// raise a notification on every assignment, even when the value is unchanged.
    /// </summary>
    [System.Serializable]
    public class AutomationContainerWithNameAndDescription : AutomationEntryContainer
    {
        private string _Name;
        private string _Description;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        public AutomationContainerWithNameAndDescription()
        {
        }
    }

    /// <summary>
    /// Base of every automation entry: a node that knows its Parent, forwards lookups upward, and
    /// supplies overridable no-op or single-entry defaults that subclasses replace.
    /// </summary>
    [System.Serializable]
    public abstract class AutomationEntry : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation, System.IDisposable
    {
        /// <summary>
        /// Cast constants passed to the tester's SetSystemStateProductiveTime in PauseIfRequested:
        /// ProductiveTimePaused when a pause begins, ProductiveTimeRunning when it ends.
        /// </summary>
        private const WELRORA.SigmaInterfaces.SystemStateSubStateProductiveTime ProductiveTimePaused = (WELRORA.SigmaInterfaces.SystemStateSubStateProductiveTime)8;
        private const WELRORA.SigmaInterfaces.SystemStateSubStateProductiveTime ProductiveTimeRunning = (WELRORA.SigmaInterfaces.SystemStateSubStateProductiveTime)1;

        /// <summary>
        /// Container above this entry; it is null at the top of the chain or after Dispose, and
        /// most forwarding members read it.
        /// </summary>
        protected AutomationEntryContainer Parent;
        /// <summary>
        /// Set by SetIndexedAutomationEntry or by SafeExecuteAsync and read by
        /// EasyAutomationPosition; it is not serialized state, just the entry's current indexed
        /// context.
        /// </summary>
        private IndexedAutomationEntry _indexedAutomationEntry;
        private bool _IsExpanded;
        private bool _isDisabledWhenRunFromOtherAutomation;
        private bool _isDisabled;
        private bool _disposed;
        /// <summary>
        /// The setter never replaces these instances; it copies x, y, z and p into them, so
        /// references returned by the getters keep seeing later updates.
        /// </summary>
        private WELRORA.MoveApi.Position _MovePosition = new WELRORA.MoveApi.Position();
        private WELRORA.MoveApi.Position _MovePositionForCalculations = new WELRORA.MoveApi.Position();

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                // The change guard matters because each notification also runs
                // Parent.ChildHasChanged through AutomationEntry_PropertyChanged.
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public bool IsDisabledWhenRunFromOtherAutomation
        {
            get { return _isDisabledWhenRunFromOtherAutomation; }
            set
            {
                if (_isDisabledWhenRunFromOtherAutomation != value)
                {
                    _isDisabledWhenRunFromOtherAutomation = value;
                    OnPropertyChanged("IsDisabledWhenRunFromOtherAutomation");
                }
            }
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                if (_isDisabled != value)
                {
                    _isDisabled = value;
                    OnPropertyChanged("IsDisabled");
                }
            }
        }

        /// <summary>
        /// Runtime value only; XmlIgnore keeps it out of saved automations.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public byte CommandType { get; set; }

        public WELRORA.MoveApi.Position MovePosition
        {
            get { return _MovePosition; }
            set
            {
                // A null value is treated as a reset: x, y, z and p are written as 0, and a
                // notification is raised, only if the stored position does not already equal a
                // freshly constructed Position.
                if (value is null)
                {
                    if (!_MovePosition.Equals(new WELRORA.MoveApi.Position()))
                    {
                        _MovePosition.x = 0d;
                        _MovePosition.y = 0d;
                        _MovePosition.z = 0d;
                        _MovePosition.p = 0d;
                        OnPropertyChanged("MovePosition");
                    }
                }
                else if (!value.Equals(_MovePosition))
                {
                    _MovePosition.x = value.x;
                    _MovePosition.y = value.y;
                    _MovePosition.z = value.z;
                    _MovePosition.p = value.p;
                    OnPropertyChanged("MovePosition");
                }
            }
        }

        /// <summary>
        /// Editor capability flags default to false; subclasses override the ones they support.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual bool SupportEditAction { get { return false; } }

        [System.Xml.Serialization.XmlIgnore]
        public virtual bool SupportEditRefresh { get { return false; } }

        [System.Xml.Serialization.XmlIgnore]
        public virtual bool SupportEditTeach { get { return false; } }

        [System.Xml.Serialization.XmlIgnore]
        public virtual bool SupportEditMove { get { return false; } }

        [System.Xml.Serialization.XmlIgnore]
        public virtual bool SupportEditCamera { get { return false; } }

        [System.Xml.Serialization.XmlIgnore]
        public int IndexNr { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public virtual string TypeName { get { return Resources.Automation_Entry; } }

        /// <summary>
        /// The background is inherited through the Parent chain; a parentless entry is transparent.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual System.Windows.Media.Brush ContainerBackGround
        {
            get
            {
                if (Parent == null)
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
                return Parent.ContainerBackGround;
            }
        }

        /// <summary>
        /// Second position with the same null-reset and copy-in behavior as MovePosition, but
        /// excluded from XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public WELRORA.MoveApi.Position MovePositionForCalculations
        {
            get { return _MovePositionForCalculations; }
            set
            {
                if (value is null)
                {
                    if (!_MovePositionForCalculations.Equals(new WELRORA.MoveApi.Position()))
                    {
                        _MovePositionForCalculations.x = 0d;
                        _MovePositionForCalculations.y = 0d;
                        _MovePositionForCalculations.z = 0d;
                        _MovePositionForCalculations.p = 0d;
                        OnPropertyChanged("MovePositionForCalculations");
                    }
                }
                else if (!value.Equals(_MovePositionForCalculations))
                {
                    _MovePositionForCalculations.x = value.x;
                    _MovePositionForCalculations.y = value.y;
                    _MovePositionForCalculations.z = value.z;
                    _MovePositionForCalculations.p = value.p;
                    OnPropertyChanged("MovePositionForCalculations");
                }
            }
        }

        /// <summary>
        /// Subscribing to its own event is what lets every property change reach the parent and
        /// hook nested notifiers.
        /// </summary>
        public AutomationEntry()
        {
            PropertyChanged += AutomationEntry_PropertyChanged;
        }

        /// <summary>
        /// Every notification calls Parent.ChildHasChanged, whether it comes from this entry or
        /// from a nested notifier it subscribed to. When the sender is this entry, the changed
        /// property is found by name through reflection. If its value is an INotifyPropertyChanged
        /// that is not an AutomationEntry, this same handler is attached to it. Changes inside that
        /// value then also reach the parent, because for them the sender differs and only the
        /// ChildHasChanged step runs.
        /// </summary>
        private void AutomationEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Parent?.ChildHasChanged();
            if (sender == (object)this)
            {
                string propName = e.PropertyName;
                foreach (System.Reflection.PropertyInfo property in System.Linq.Enumerable.Where(GetType().GetProperties(), p => p.Name == propName))
                {
                    object value = property.GetValue(this);
                    if (!(value is AutomationEntry))
                    {
                        if (value is System.ComponentModel.INotifyPropertyChanged notifier)
                        {
                            notifier.PropertyChanged += AutomationEntry_PropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaf default; an entry executes once unless a subclass overrides this.
        /// </summary>
        public virtual int GetNrOfExecutions()
        {
            return 1;
        }

        /// <summary>
        /// Forwards without a null check, so Parent must be set.
        /// </summary>
        public virtual void ExecuteFiducialsAndCloseMonitorWindow()
        {
            Parent.ExecuteFiducialsAndCloseMonitorWindow();
        }

        /// <summary>
        /// Stores the parent and subscribes to its notifications. A ContainerBackGround change on
        /// the parent is re-raised on this entry only while the active run settings are in
        /// AutomationEditor edit mode, so bound backgrounds refresh down the tree while editing.
        /// Each call adds another subscription to the given parent.
        /// </summary>
        public virtual void SetParent(AutomationEntryContainer parent)
        {
            Parent = parent;
            if (parent != null)
            {
                parent.PropertyChanged += (s, e) =>
                {
                    RunSettings runSettings = GetActiveRunSettings();
                    if (runSettings != null && runSettings.EditMode == JoystickEditMode.AutomationEditor && e.PropertyName == "ContainerBackGround")
                    {
                        OnPropertyChanged("ContainerBackGround");
                    }
                };
            }
        }

        /// <summary>
        /// Default calculation hands the incoming position back through the helper; the fiducial
        /// and start position arguments are ignored here.
        /// </summary>
        public virtual PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, WELRORA.MoveApi.Position calculatedstartpos)
        {
            return AutomationModel.Helpers.CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative);
        }

        /// <summary>
        /// Bubbles up the chain until a container that handles saving; does nothing when there is
        /// no parent.
        /// </summary>
        public virtual void SaveAutomation()
        {
            Parent?.SaveAutomation();
        }

        public virtual void OnEntryExecutionFinished(AutomationEntry entry)
        {
            Parent?.OnEntryExecutionFinished(entry);
        }

        /// <summary>
        /// No-op defaults for entries without refresh or move behavior.
        /// </summary>
        public virtual void Refresh(IndexedAutomationEntry indexedEntry)
        {
        }

        public virtual System.Threading.Tasks.Task MoveToAsync(IndexedAutomationEntry indexedEntry)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// These fiducial and test-position lookups and additions dereference Parent directly and
        /// need a parent.
        /// </summary>
        public virtual FiducialPosition GetFiducialPosition(string name)
        {
            return Parent.GetFiducialPosition(name);
        }

        public virtual TestImageProcessingPosition GetTestImageProcessingPosition(string index)
        {
            return Parent.GetTestImageProcessingPosition(index);
        }

        /// <summary>
        /// Null when there is no parent or no active run settings; callers such as GetToolPosition
        /// check for that.
        /// </summary>
        public virtual WELRORA.SharedClasses.ITester GetTester()
        {
            return GetActiveRunSettings()?.Tester;
        }

        public virtual void GetAutomationData(out int automationNr, out string automationName)
        {
            // Defaults apply when there is no parent; otherwise the parent overwrites both
            // outputs.
            automationNr = 0;
            automationName = null;
            Parent?.GetAutomationData(out automationNr, out automationName);
        }

        public virtual void AddFiducialPosition(string fiducialName, FiducialPosition fidpos)
        {
            Parent.AddFiducialPosition(fiducialName, fidpos);
        }

        public virtual void AddTestImageProcessingPosition(string index, TestImageProcessingPosition tip)
        {
            Parent.AddTestImageProcessingPosition(index, tip);
        }

        /// <summary>
        /// Leaf version: returns a new list holding this entry if it is a T, otherwise an empty
        /// list.
        /// </summary>
        public virtual System.Collections.Generic.List<T> GetEntriesOfType<T>() where T : class
        {
            System.Collections.Generic.List<T> entries = new System.Collections.Generic.List<T>();
            if (this is T entry)
            {
                entries.Add(entry);
            }
            return entries;
        }

        public void SetIndexedAutomationEntry(IndexedAutomationEntry indexedentry)
        {
            _indexedAutomationEntry = indexedentry;
        }

        public IndexedAutomationEntry GetIndexedAutomationEntry()
        {
            return _indexedAutomationEntry;
        }

        public void ClearIndexedAutomationEntry()
        {
            _indexedAutomationEntry = null;
        }

        /// <summary>
        /// Records the indexed entry before the disabled checks, so it is set even when nothing
        /// runs. Execute is cleared before each attempt, so only a Retry choice loops. Trace:
        /// ExecuteAsync throws ResolvableRunAutomationException and the user picks Retry, so
        /// execute and error become true. ExecuteAsync then runs again with error true; if it
        /// succeeds, OnEntryExecutionFinished runs and the loop ends. Skip ends the loop without
        /// OnEntryExecutionFinished. Other exceptions propagate unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task SafeExecuteAsync(IndexedAutomationEntry indexedentry, bool runFromOtherAutomation = false, bool useSafeZHeight = true)
        {
            _indexedAutomationEntry = indexedentry;
            // Disabled entries only log and return, without ExecuteAsync and without
            // OnEntryExecutionFinished.
            if (IsDisabled)
            {
                SetLogAutomationMessage("Disabled");
                return;
            }
            if (runFromOtherAutomation && IsDisabledWhenRunFromOtherAutomation)
            {
                SetLogAutomationMessage("Disabled because it is run from another automation");
                return;
            }
            bool execute = true;
            bool error = false;
            while (execute)
            {
                try
                {
                    execute = false;
                    await ExecuteAsync(indexedentry, useSafeZHeight, error).ConfigureAwait(false);
                    // Inside the try, so a resolvable exception from the finish notification also
                    // goes through the dialog.
                    OnEntryExecutionFinished(this);
                }
                catch (ResolvableRunAutomationException ex)
                {
                    execute = HandleResolvableExecutionError(ex, true);
                    error = true;
                }
                catch (ResolvableNotSkippableRunAutomationException ex)
                {
                    execute = HandleResolvableExecutionError(ex, false);
                    error = true;
                }
                catch (System.OperationCanceledException ex)
                {
                    throw new RunAutomationException("The operation has been canceled manually", AutomationApplicationErrors.OperatorCancelRequested, ex);
                }
            }
        }

        /// <summary>
        /// Returns true for Retry and false for Skip, and throws for Stop or any unhandled choice.
        /// The skippable flag is passed to the dialog; the not-skippable exception passes false.
        /// </summary>
        internal bool HandleResolvableExecutionError(BaseResolvableAutomationException ex, bool skippable)
        {
            // Without run settings there is no dialog; the run stops with an exception that wraps
            // the original.
            RunSettings runSettings = GetActiveRunSettings() ?? throw new RunAutomationException("No run settings", AutomationApplicationErrors.StopRequestedFromErrorDialog, ex);
            WELRORA.SharedClasses.ITester tester = GetTester();
            // The dialog is built and shown through the dispatcher helper, inside
            // WrapAroundFiducialMonitorNotShown. The online report state is switched off before
            // ShowDialog and back on after it.
            runSettings.WrapAroundFiducialMonitorNotShown(tester, () =>
            {
                WELRORA.Wpf.MVVM.TaskServices.PerformInvokeDispatcherAction(() =>
                {
                    WELRORA.SharedClasses.IMachineParameters machineParameters = GetAutomation().AutomationModelServices.GetMachineParameters();
                    runSettings.CheckReportOnlineState(false);
                    AutomationModel.Views.WindowAutomationErrorDialog dialog = new AutomationModel.Views.WindowAutomationErrorDialog(tester, AutomationModel.ViewModels.GenericRunSettings.ParentWindow, runSettings.CurrentUser, "0", this, ex, skippable, machineParameters);
                    dialog.ShowDialog();
                    runSettings.CheckReportOnlineState(true);
                }, "AutomationEntry.HandleResolvableExecutionError Show automation error dialog", true);
            });
            // The choice is read from a static on the dialog class, not from the dialog instance,
            // so it is shared across all entries.
            switch (AutomationModel.Views.WindowAutomationErrorDialog.ErrorDialogChoice)
            {
                case ENAutomationErrorResult.Retry:
                    return true;
                case ENAutomationErrorResult.Skip:
                    return false;
                case ENAutomationErrorResult.Stop:
                    // Clearing IsContinuous before throwing keeps a continuous run from starting
                    // its next cycle after a stop.
                    runSettings.IsContinuous = false;
                    throw new RunAutomationException("Stop requested from error dialog", AutomationApplicationErrors.StopRequestedFromErrorDialog, ex);
                default:
                    throw new RunAutomationException(string.Format("Choice {0} is not handled", AutomationModel.Views.WindowAutomationErrorDialog.ErrorDialogChoice), AutomationApplicationErrors.DialogChoiceNotHandled, ex);
            }
        }

        /// <summary>
        /// Default body does nothing; error is true when the call is a retry after a handled
        /// resolvable error.
        /// </summary>
        public virtual System.Threading.Tasks.Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// GetPattern and GetMatrix return null without a parent, while GetFiducial needs one.
        /// </summary>
        public virtual AutomationEntryContainer GetPattern(string name)
        {
            return Parent?.GetPattern(name);
        }

        public virtual MatrixEntry GetMatrix(string name)
        {
            return Parent?.GetMatrix(name);
        }

        public virtual SetFiducialEntry GetFiducial(string name)
        {
            return Parent.GetFiducial(name);
        }

        /// <summary>
        /// Runs ExecuteAsync directly with safe Z height and no error flag, wrapped by
        /// WrapAroundSpreadAsync. It bypasses SafeExecuteAsync, so the disabled flags and the error
        /// dialog do not apply here.
        /// </summary>
        public virtual System.Threading.Tasks.Task ActionAsync(IndexedAutomationEntry indexedEntry)
        {
            WELRORA.SharedClasses.ITester tester = GetTester();
            RunSettings runSettings = GetActiveRunSettings();
            return AutomationModel.Services.TesterServices.WrapAroundSpreadAsync(tester, runSettings, () => ExecuteAsync(indexedEntry, true, false));
        }

        public virtual int CountEntries()
        {
            return 1;
        }

        /// <summary>
        /// The three message methods forward to the parent, or write to Trace when there is none,
        /// so messages from detached entries are not lost silently.
        /// </summary>
        internal virtual void SetRunAutomationMessage(string message)
        {
            if (Parent != null)
            {
                Parent.SetRunAutomationMessage(message);
                return;
            }
            System.Diagnostics.Trace.WriteLine("SetRunAutomationMessage: No parent to display '" + message + "'");
        }

        internal virtual void SetLogAutomationMessage(string message)
        {
            if (Parent != null)
            {
                Parent.SetLogAutomationMessage(message);
                return;
            }
            System.Diagnostics.Trace.WriteLine("SetLogAutomationMessage: No parent to display '" + message + "'");
        }

        internal virtual void SetUserActionRequiredMessage(string message)
        {
            if (Parent != null)
            {
                Parent.SetUserActionRequiredMessage(message);
                return;
            }
            System.Diagnostics.Trace.WriteLine("SetUserActionRequiredMessage: No parent to display '" + message + "'");
        }

        /// <summary>
        /// Null-safe root for many other members; it returns null for a parentless entry.
        /// </summary>
        internal virtual RunSettings GetActiveRunSettings()
        {
            return Parent?.GetActiveRunSettings();
        }

        internal virtual RunStorage GetRunStorage()
        {
            return Parent?.GetRunStorage();
        }

        /// <summary>
        /// The name registry lives higher in the chain; without a parent these return null or do
        /// nothing.
        /// </summary>
        internal virtual string GetNextAvailableName(string prefix)
        {
            return Parent?.GetNextAvailableName(prefix);
        }

        internal virtual System.Collections.Generic.IEnumerable<string> GetUnavailableNames()
        {
            return Parent?.GetUnavailableNames();
        }

        internal virtual void RemoveNameFromKnownNames(string name)
        {
            Parent?.RemoveNameFromKnownNames(name);
        }

        internal virtual void AddNameToKnownNames(string name)
        {
            Parent?.AddNameToKnownNames(name);
        }

        /// <summary>
        /// Null when no tester is available. The cast gives null when this entry does not implement
        /// IToolToCameraProvider, and that null is passed on.
        /// </summary>
        public WELRORA.MoveApi.Position GetToolPosition()
        {
            WELRORA.SharedClasses.ITester tester = GetTester();
            if (tester == null)
            {
                return null;
            }
            return AutomationModel.Services.TesterServices.GetToolPosition(tester, tester.CurrentStagePosition, this as IToolToCameraProvider, true);
        }

        public AutomationEntryContainer GetParent()
        {
            return Parent;
        }

        /// <summary>
        /// Walks up through Parent until it finds an Automation. It returns this entry itself if it
        /// is one, and null if the chain ends first.
        /// </summary>
        public Automation GetAutomation()
        {
            AutomationEntry entry = this;
            while (entry != null && !(entry is Automation))
            {
                entry = entry.Parent;
            }
            return entry as Automation;
        }

        public virtual FiducialPosition FindFiducial()
        {
            return Parent?.FindFiducial();
        }

        public virtual SetFiducialEntry FindFiducialEntry()
        {
            return Parent?.FindFiducialEntry();
        }

        /// <summary>
        /// Returns success, the image path and the two numbers reported by the camera save. It
        /// gives false, null, 0, 0 when no camera matches the stage position or no file exists
        /// afterwards.
        /// </summary>
        public async System.Threading.Tasks.Task<System.ValueTuple<bool, string, double, double>> MakeHalconPictureAsync(WELRORA.SigmaInterfaces.StagePosition cameraPosition)
        {
            WELRORA.SharedClasses.ITester tester = GetTester();
            RunSettings runSettings = GetActiveRunSettings();
            WELRORA.NuGet.CameraService.Common.ServiceUI.ICameraServiceUi camera = tester.CameraFromStagePosition(cameraPosition);
            if (camera != null)
            {
                // A null service gives a null path; File.Exists returns false for null, so neither
                // the delete nor the success branch is taken.
                string imagePath = runSettings.ImageProcessingService?.GetHalconImagePath();
                // Deleting any previous image first means the later File.Exists check succeeds
                // only if this save wrote the file.
                if (System.IO.File.Exists(imagePath))
                {
                    System.IO.File.Delete(imagePath);
                }
                System.ValueTuple<double, double> pictureResult = await WELRORA.CameraService.BackwardsCompatibility.CameraExtensions.SaveCameraPictureAsync(camera, this, imagePath, camera.GetDefaultImageFormat()).ConfigureAwait(false);
                double first = pictureResult.Item1;
                double second = pictureResult.Item2;
                if (System.IO.File.Exists(imagePath))
                {
                    return new System.ValueTuple<bool, string, double, double>(true, imagePath, first, second);
                }
            }
            return new System.ValueTuple<bool, string, double, double>(false, null, 0d, 0d);
        }

        /// <summary>
        /// When easy automation is enabled, returns a copy with z replaced by the alignment height
        /// and leaves the input untouched. Example: pos (10, 20, 5, p) with AlignmentHeight 30
        /// returns (10, 20, 30, p). Otherwise the same instance, possibly null, is returned.
        /// </summary>
        public WELRORA.MoveApi.Position EasyAutomationAlignmentHeightPosition(WELRORA.MoveApi.Position pos)
        {
            // The null test comes first, so Parent.EasyAutomation is read only for a non-null
            // position.
            if (!(pos is null) && Parent.EasyAutomation.IsEnabled)
            {
                WELRORA.MoveApi.Position alignmentPosition = new WELRORA.MoveApi.Position(pos);
                alignmentPosition.z = Parent.EasyAutomation.AlignmentHeight;
                return alignmentPosition;
            }
            return pos;
        }

        /// <summary>
        /// Computes the move for the stored indexed entry and adjusts its height; it returns null
        /// until an indexed entry has been set.
        /// </summary>
        public WELRORA.MoveApi.Position EasyAutomationPosition()
        {
            if (_indexedAutomationEntry != null)
            {
                WELRORA.MoveApi.Position position = AutomationModel.Helpers.CalculateMoveHelpersForIndexedItems.CalculateMove(_indexedAutomationEntry, false);
                return EasyAutomationAlignmentHeightPosition(position);
            }
            return null;
        }

        /// <summary>
        /// Blocks the calling thread, polling every 100 ms, until the pause request clears or the
        /// run is canceled. Without run settings the token is default and never canceled, so only
        /// clearing the pause ends the wait. After a cancel it still logs resuming and sets the
        /// running state, so callers must check cancellation themselves.
        /// </summary>
        public void PauseIfRequested()
        {
            System.Threading.CancellationToken cancellationToken = default;
            RunSettings runSettings = GetActiveRunSettings();
            if (runSettings != null)
            {
                cancellationToken = runSettings.CancellationToken;
            }
            if (IsPauseRequested())
            {
                WELRORA.SharedClasses.ITester tester = GetTester();
                tester.SetSystemStateProductiveTime(ProductiveTimePaused);
                SetLogAutomationMessage("Pausing automation.");
                // GetAutomation is called again on resume, so this entry must sit under an
                // Automation for the whole pause.
                GetAutomation().IsPaused = true;
                while (IsPauseRequested() && !cancellationToken.IsCancellationRequested)
                {
                    System.Threading.Thread.Sleep(100);
                }
                GetAutomation().IsPaused = false;
                SetLogAutomationMessage("Resuming automation.");
                tester.SetSystemStateProductiveTime(ProductiveTimeRunning);
            }
        }

        /// <summary>
        /// Forwards to the parent; subclasses at the top of the chain override it to answer
        /// directly.
        /// </summary>
        protected virtual bool IsPauseRequested()
        {
            return Parent.IsPauseRequested();
        }

        /// <summary>
        /// Remote-control hooks default to doing nothing and reporting false.
        /// </summary>
        public virtual void ResetRemoteControlledLocations()
        {
        }

        public virtual void SetRemoteControlledLocation(string location)
        {
        }

        public virtual bool RemoteHostDefinesMatrixElementsToTest()
        {
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the Parent reference is released; the _disposed flag makes a second call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                Parent = null;
            }
            _disposed = true;
        }
    }
}
