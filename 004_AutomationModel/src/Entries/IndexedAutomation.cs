/*
 * Runs a top-level Automation on the tester and offers static helpers that move through the nested
 * entry tree by index paths, where each int in the path picks a child at one nesting level.
 * ExecuteAsync subscribes the pause and resume handlers and checks tool counters. It closes the
 * cameras that Halcon script entries list, then runs the base execution while
 * Automation_EntryExecuted updates progress. Its finally block restores the edit mode, reopens
 * those cameras, moves the stage and unsubscribes the handlers. The progress values raise
 * property-change notifications and are copied onto the tester's IProgressIndicator.
 */
namespace AutomationModel.Entries
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using AutomationModel.Helpers;
    using AutomationModel.Services;
    using WELRORA.CameraManagementService.Models;
    using WELRORA.CondorSigma;
    using WELRORA.MapToFieldNamesService;
    using WELRORA.NuGet.CameraService.Common.ServiceUI;
    using WELRORA.SharedClasses;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;

    public class IndexedAutomation : IndexedAutomationEntryContainer
    {
        #region Private Fields

        /// <summary>
        /// File name placed under each camera's serial-number folder in _camerasFolderName;
        /// CheckToOpenCamerasAsync loads it only when that file exists.
        /// </summary>
        private const string CamerasSettingsFileName = "settings.json";

        /// <summary>
        /// Counts the EntryExecuted events of the current run; ExecuteAsync resets it to 0 before
        /// the base execution starts.
        /// </summary>
        private int _currentProgressIndex;

        /// <summary>
        /// Set first to the number of distinct entries, then replaced by Item.GetNrOfExecutions()
        /// each time an entry finishes.
        /// </summary>
        private int _maxProgressIndex;

        private bool _disposed = false;

        /// <summary>
        /// Root of the per-camera settings, giving paths such as
        /// BaseDir/Cameras/&lt;serial&gt;/settings.json.
        /// </summary>
        private readonly string _camerasFolderName = Path.Combine(Utils.BaseDir, "Cameras");

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Notifies only when the value really changes, so setting the same number again raises no
        /// PropertyChanged.
        /// </summary>
        public int CurrentProgressIndex
        {
            get { return _currentProgressIndex; }
            set
            {
                if (_currentProgressIndex != value)
                {
                    _currentProgressIndex = value;
                    OnPropertyChanged(nameof(CurrentProgressIndex));
                }
            }
        }

        public int MaxProgressIndex
        {
            get { return _maxProgressIndex; }
            set
            {
                if (_maxProgressIndex != value)
                {
                    _maxProgressIndex = value;
                    OnPropertyChanged(nameof(MaxProgressIndex));
                }
            }
        }

        /// <summary>
        /// Read by GetAutomationStartIndex, where null falls back to "0".
        /// </summary>
        public string AutomationStartIndex { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Wraps the automation as Item; ExecuteAsync and both event handlers need Item to be an
        /// Automation and otherwise only trace or return.
        /// </summary>
        public IndexedAutomation(Automation automation)
            : base(0, 0, automation)
        {
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// triggered by tester, that pause request was received.
        /// </summary>
        private void HandlePauseRequest(object sender, EventArgs e)
        {
            // Sets two flags: ShouldPause requests the pause, and OperatorActionRequiredToResume
            // makes HandleResumeRequest ignore automatic resumes until the operator is involved.
            if (Item is Automation automationReference)
            {
                Trace.WriteLine("IndexedAutomation, handling PauseRequest event, wait for pause now.");
                automationReference.ShouldPause = true;
                automationReference.OperatorActionRequiredToResume = true;
                return;
            }

            Trace.WriteLine("IndexedAutomation, handling PauseRequest event, automation reference == null.");
        }

        /// <summary>
        /// triggered by tester, that the safepipe is available again
        /// and that indexed automation can try to trigger resume automatically.
        /// </summary>
        private void HandleResumeRequest(object sender, EventArgs e)
        {
            if (!(Item is Automation automationReference))
            {
                Trace.WriteLine("IndexedAutomation, handling automatic ResumeRequest event, automation reference == null.");
                return;
            }

            // Automatic resume is refused while operator action is required, unless the automation
            // already waits on operator confirmation; for example required=true and waiting=false
            // is ignored, while true and true goes on to the machine check.
            if (automationReference.OperatorActionRequiredToResume &&
                !automationReference.WaitingOnOperatorConfirmation)
            {
                Trace.WriteLine("IndexedAutomation, handling automatic ResumeRequest event, ignored - operator action required to resume.");
                return;
            }

            // Even when resume is allowed, ShouldPause is cleared only if the machine is ready to
            // move; otherwise the automation stays paused until a later ResumeRequested succeeds.
            if (automationReference.MachineReadyToMove())
            {
                Trace.WriteLine("IndexedAutomation, handling automatic ResumeRequest event, trigger resume now.");
                automationReference.ShouldPause = false;
            }
            else
            {
                Trace.WriteLine("IndexedAutomation, handling automatic ResumeRequest event, denied - machine is not ready to move.");
            }
        }

        /// <inheritdoc/>
        public async override Task ExecuteImageProcessingAsync(bool runFromMatrix, bool useSafeZHeight, bool includeSubContainers, bool preparelocations = false, bool includetestimageprocessing = true)
        {
            // Item may not be an AutomationEntryContainer, so the null-conditional calls skip the
            // window cleanup in that case.
            var activeRunSettings = (Item as AutomationEntryContainer)?.GetActiveRunSettings();
            activeRunSettings?.CleanupFiducialMonitorWindow();
            activeRunSettings?.CleanupImageProcessWindow();

            // Passes false for runFromMatrix whatever the caller gave, then updates the fiducial
            // OK state of all containers once every sub-container has been processed.
            await base.ExecuteImageProcessingAsync(false, useSafeZHeight, includeSubContainers, preparelocations, includetestimageprocessing).ConfigureAwait(false);
            AutomationModel.Helpers.FindFiducialHelpers.UpdateFiducialOKForAllContainers(this);
        }

        public override async Task ExecuteAsync(bool runFromOtherAutomation = false, bool useSafeZHeight = false)
        {
            // Clears progress reporting and the fiducial OK flags that ExecuteImageProcessingAsync
            // sets, so this run starts without them.
            StartExecute();
            FindFiducialHelpers.ClearFiducialOKForAllContainers(this);

            // message is done after running to make sure there is not a trigger problem.
            string message = null;
            var indexedautomation = Item;
            var automation = indexedautomation as Automation;

            // Without an Automation item nothing has been changed yet, so returning here needs no
            // cleanup.
            if (automation == null)
            {
                return;
            }

            automation.ResetSampleDefinitionCounters();
            var runsettings = automation.ActiveRunSettings;
            var tester = automation.GetTester();
            // The edit mode is saved and forced to Unlimited for the run; it is restored in the
            // finally block or before each early return.
            var editmode = runsettings.EditMode;
            runsettings.EditMode = JoystickEditMode.Unlimited;

            if (tester != null)
            {
                // Removing the handlers before adding them leaves exactly one subscription each,
                // even when the same tester already holds handlers from an earlier call.
                tester.PauseRequested -= HandlePauseRequest;
                tester.ResumeRequested -= HandleResumeRequest;
                tester.PauseRequested += HandlePauseRequest;
                tester.ResumeRequested += HandleResumeRequest;

                ((IProgressIndicator)tester).MaxProgressIndex = MaxProgressIndex;
                ((ISystemStateManager)tester).SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.DoingAutomationCheck);

                // Tool counters are checked only outside skip-test mode. In the result, Item1
                // carries an error and Item2 a warning; the error wins when both are set, and null
                // means there is nothing to report.
                if (!runsettings.SkipTestMode)
                {
                    Tuple<string, string> toolCounterResult = ToolCounterHelpers.VerifyToolCountersBeforeRun(tester, this, runsettings);
                    if (toolCounterResult != null)
                    {
                        if (!string.IsNullOrEmpty(toolCounterResult.Item1))
                        {
                            var activeUser = runsettings.CurrentUser;
                            // A user below Engineer, or no user at all, can only acknowledge the
                            // error and the run is cancelled; Engineer and above may choose Yes to
                            // continue.
                            if (activeUser == null || activeUser.OperatorLevel < EnOperatorLevel.Engineer)
                            {
                                Utils.MessageBoxImpl.MessageBoxShow(toolCounterResult.Item1 + Environment.NewLine + Environment.NewLine + Resources.ToolCounterError_AutomationCanceled, Resources.ToolCounterError_Title, MessageBoxButton.OK);
                                // These early returns happen before the try block, so the finally
                                // cleanup does not run; the edit mode, the pause handlers and the
                                // idle state are restored here instead.
                                runsettings.EditMode = editmode;
                                tester.PauseRequested -= HandlePauseRequest;
                                tester.ResumeRequested -= HandleResumeRequest;
                                ((ISystemStateManager)tester).SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.AutomationIdle);
                                return;
                            }
                            var answer = Utils.MessageBoxImpl.MessageBoxShow(toolCounterResult.Item1 + Environment.NewLine + Environment.NewLine + Resources.ToolCounterError_YesToContinueNoToCancel, Resources.ToolCounterError_Title, MessageBoxButton.YesNo);
                            if (answer == MessageBoxResult.No)
                            {
                                runsettings.EditMode = editmode;
                                tester.PauseRequested -= HandlePauseRequest;
                                tester.ResumeRequested -= HandleResumeRequest;
                                ((ISystemStateManager)tester).SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.AutomationIdle);
                                return;
                            }
                        }
                        else if (!string.IsNullOrEmpty(toolCounterResult.Item2))
                        {
                            // A warning is only shown; the run goes on after OK.
                            Utils.MessageBoxImpl.MessageBoxShow(toolCounterResult.Item2 + Environment.NewLine + Environment.NewLine + Resources.ToolCounterError_WarningText, Resources.ToolCounterError_WarningTitle, MessageBoxButton.OK);
                        }
                    }
                }
            }

            try
            {
                // CheckAutomation throws RunAutomationException, which the catch below handles, so
                // a failed check still goes through the finally cleanup.
                CheckAutomation();
                // Cameras listed by Halcon script entries are closed before the run and reopened
                // in the finally block.
                CheckToCloseCameras(tester);
                CurrentProgressIndex = 0;
                // Distinct counts a repeated entry reference once, e.g. entries [A, B, A] give a
                // maximum of 2.
                MaxProgressIndex = GetAutomationEntries().Distinct().Count();
                if (tester != null)
                {
                    ((IProgressIndicator)tester).MaxProgressIndex = MaxProgressIndex;
                }

                // triggered after each entry - indexedautomationentry...
                // not after each item in case of loop...?
                // to not show operator 'nearly complete' trigger help from the
                // tester only after an entry has been run that could actually
                // indicate the automation is complete.
                // => only update at the end of the automation in this case.
                automation.EntryExecuted += Automation_EntryExecuted;
                // With ConfigureAwait(false) the rest of the method may continue off the UI
                // thread, and the error message in the finally block is shown through
                // WpfControlExtensions.Invoke.
                await base.ExecuteAsync(runFromOtherAutomation, useSafeZHeight).ConfigureAwait(false);
            }
            catch (RunAutomationException raex)
            {
                // Only RunAutomationException is handled here; any other exception propagates once
                // the finally block has run.
                Utils.HandleException(raex, false);
                try
                {
                    // Moving the stage to Unload here also makes the finally block skip
                    // ToToolStagePosition, because the current position is then Unload.
                    TesterServices.SetStagePosition(tester, runsettings, StagePosition.Unload);
                    message = raex.Message;
                    automation.CorrectRunNumber();
                    automation.SetLogAutomationMessage(raex.Message);
                    runsettings.CleanupFiducialMonitorWindow();
                    runsettings.CleanupImageProcessWindow();

                    // indicating to the calling automation container that things went wrong in this automation.
                    runsettings.ErrorOccurred = true;

                    // if there is a repeat => make sure it stops in case of error.
                    runsettings.IsContinuous = false;

                    // With the map cleared, the AutomationFinishedChecks call at the end of the
                    // finally block does nothing after an error.
                    runsettings.SubstrateMapToAutomation = null;
                }
                catch (Exception ex)
                {
                    // Failures during error cleanup are logged and swallowed, so the finally block
                    // still runs and any saved message is still shown.
                    Utils.HandleException(ex, false);
                }
            }
            finally
            {
                // Reopens the cameras closed by CheckToCloseCameras, whether the run succeeded or
                // failed.
                await CheckToOpenCamerasAsync(tester);
                if (automation != null)
                {
                    automation.EntryExecuted -= Automation_EntryExecuted;
                }

                if (runsettings != null)
                {
                    runsettings.EditMode = editmode;
                    runsettings.ActiveAutohookParameters = null;
                }

                ResetMatrixLocations();

                // Going to the easy-automation safe height happens only with a tester and an
                // enabled EasyAutomation.
                if (tester != null && automation.EasyAutomation?.IsEnabled == true)
                {
                    TesterServices.GotoEasyAutomationSafeHeight(tester, runsettings, automation.EasyAutomation);
                }

                TesterServices.UnSpread(tester, runsettings);

                if (!(tester is null))
                {
                    // A stage that was not already sent to Unload, for example after a normal
                    // finish, is returned to the tool position.
                    if (tester.CurrentStagePosition != StagePosition.Unload)
                    {
                        automation?.ToToolStagePosition(true);
                    }
                    ((ISystemStateManager)tester).SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.AutomationIdle);
                    tester.PauseRequested -= HandlePauseRequest;
                    tester.ResumeRequested -= HandleResumeRequest;
                }

                // message is set only on the RunAutomationException path, so a normal run shows no
                // dialog.
                if (message != null)
                {
                    WpfControlExtensions.Invoke(new Action(() =>
                    {
                        Utils.MessageBoxImpl.MessageBoxShow(message, "Automation error", MessageBoxButton.OK);
                    }));
                }

                // Runs the finished checks against the remote host when a substrate map is still
                // set, which after an error it no longer is.
                runsettings?.SubstrateMapToAutomation?.AutomationFinishedChecks(runsettings?.RemoteHost);
            }
        }

        /// <summary>
        /// Returns a list with ids of cameras that should be closed during automation.
        /// </summary>
        /// <returns></returns>
        private List<string> GetCameraIdsToClose()
        {
            // Builds one ClosedCameraIds collection per Halcon script entry reference, so a
            // repeated entry adds its ids again before the merge below.
            var camerasIdsPerScriptEntry = GetAutomationEntries()
                .Where(entry => entry.Item is RunHalconScriptEntry)
                .Select(entry => entry.Item)
                .Cast<RunHalconScriptEntry>()
                .ToList()
                .Select(e => e.ScriptSettings.ClosedCameraIds)
                .ToList();
                
            // Merges while keeping first-seen order and dropping duplicates, e.g. [[c1, c2], [c2,
            // c3]] gives [c1, c2, c3].
            var allIds = new List<string>();
            foreach (var camIds in camerasIdsPerScriptEntry)
            {
                foreach (var camId in camIds)
                {
                    if (!allIds.Contains(camId))
                    {
                        allIds.Add(camId);
                    }
                }
            }

            return allIds;
        }

        /// <summary>
        /// Open all cameras that need to be opened based on their profile.
        /// </summary>
        private async Task CheckToOpenCamerasAsync(ITester tester)
        {
            if (tester == null)
            {
                return;
            }

            var ids = GetCameraIdsToClose();
            // Each returned pair maps a connection type (Key) to the camera ids connected with it
            // (Value), which is then searched for each id.
            var connectedCameras = tester.CameraManagementService.GetConnectedCameras(true);

            foreach (var camId in ids)
            {
                // find key (== connectiontype the camera was (also) connected with)
                // and then open the camera.
                foreach (var entry in connectedCameras)
                {
                    // A camera found under several connection types is opened once for each
                    // matching key.
                    if (entry.Value.Contains(camId))
                    {
                        ICameraServiceUi cam = tester.CameraManagementService.OpenCamera(camId, entry.Key);
                        // The settings path uses the serial number reported by the opened camera,
                        // not the id from the script settings.
                        var settingsPath = Path.Combine(_camerasFolderName, cam.GetSerialNumber(), CamerasSettingsFileName);
                        if (File.Exists(settingsPath))
                        {
                            await cam.LoadSettingsAsync(settingsPath);
                        }
                    } 
                }
            }
            return;
        }

        private void CheckToCloseCameras(ITester tester)
        {
            // Without a tester nothing is closed, matching CheckToOpenCamerasAsync, which then has
            // nothing to reopen.
            if (tester == null)
            {
                return;
            }
            // clean up any cameras in case of error etc.
            // => cameras that are made available by this automation run
            // should also be cleaned up after this automation is done.
            var ids = GetCameraIdsToClose();

            foreach (var camId in ids)
            {
                tester.CameraManagementService.CloseCamera(camId);
            }

            return;
		}

        private void Automation_EntryExecuted(object sender, EventArgs e)
		{
            // The maximum is recomputed after each entry, replacing the distinct-entry count set
            // at the start with the execution count reported by Item.
            MaxProgressIndex = Item.GetNrOfExecutions();
			CurrentProgressIndex++;
            if ((Item as Automation)?.GetTester() is ITester tester)
            {
                ((IProgressIndicator)tester).MaxProgressIndex = MaxProgressIndex;
                ((IProgressIndicator)tester).CurrentProgressIndex = CurrentProgressIndex;
                // Idle is set only on exact equality, e.g. the fifth event with a maximum of 5;
                // the finally block of ExecuteAsync sets idle in every case anyway.
                if (CurrentProgressIndex == MaxProgressIndex)
                {
                    ((ISystemStateManager)tester).SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.AutomationIdle);
                }
            }
        }

		#endregion Private Methods

		#region Public Overrides

		/// <summary>
		/// The direct sub-entries feed the progress maximum, the camera id collection and the
		/// leadframe queries.
		/// </summary>
		public override List<IndexedAutomationEntry> GetAutomationEntries()
        {
            return GetSubEntries();
        }

        /// <summary>
        /// Check the current automation for special conditions
        /// Throw an exception if at least one check fails
        /// </summary>
        public void CheckAutomation()
        {
            // check used for setter: in this case it is possible that multiple 'setters' exist in automation.
            if (!CheckForExecuteCombinedAndFiducialsOrTestImageProcessing())
            {
                throw new RunAutomationException("This automation uses 'Test Image Processing' or one or more 'Set Fiducial' entries have the 'Combined' option set. Make sure to add the 'Execute combined' entry to the automation!", AutomationApplicationErrors.CheckAutomationError);
            }
        }

        internal bool CheckForExecuteCombinedAndFiducialsOrTestImageProcessing()
        {
            bool hasExecuteCombinedAndFiducials;
            // The helper reports through its out flag whether a required 'Execute combined' entry
            // is missing; the negation makes true mean the check passes.
            this.CheckForExecuteCombinedAndFiducialsOrTestImageProcessing(true, false, false, out hasExecuteCombinedAndFiducials);
            return !hasExecuteCombinedAndFiducials;
        }

        /// <summary>
        /// retrieves all matrixentries used in this automation
        /// </summary>
        public void GetAllMatrixEntries(out Dictionary<string, IAutomationMatrixSettings> allmatrixentries)
        {
            // Starts with an empty dictionary that GetMatrixEntries fills and hands back through
            // the same out parameter.
            allmatrixentries = new Dictionary<string, IAutomationMatrixSettings>();
            this.GetMatrixEntries(allmatrixentries, out allmatrixentries);
        }

        /// <summary>
        /// retrieves all LeadframeLoadEntries used in this automation
        /// </summary>
        public void GetAllRemotelyControlledLeadframeLoadEntries(out IEnumerable<IRemoteControlledLeadframeLoadEntry> remotelyControlledLeadframeLoadEntries)
        {
            var result = new List<IRemoteControlledLeadframeLoadEntry>();

            // Three passes each take distinct items of one entry type and append them in a fixed
            // order: LeadframeLoadEntry, then LeadframeLoadRemoteEntry, then SetLeadframeEntry.
            var leadframeLoadEntries = GetAutomationEntries()
                .Select(indexedEntry => indexedEntry.Item)
                .OfType<LeadframeLoadEntry>()
                .Distinct();
            if (leadframeLoadEntries != null)
            {
                result.AddRange(leadframeLoadEntries);
            }

            var leadframeLoadRemoteEntires = GetAutomationEntries()
                .Select(indexedEntry => indexedEntry.Item)
                .OfType<LeadframeLoadRemoteEntry>()
                .Distinct();
            if (leadframeLoadRemoteEntires != null)
            {
                result.AddRange(leadframeLoadRemoteEntires);
            }

            var setLeadframeEntries = GetAutomationEntries()
                .Select(indexedEntry => indexedEntry.Item)
                .OfType<SetLeadframeEntry>()
                .Distinct();
            if (setLeadframeEntries != null)
            {
                result.AddRange(setLeadframeEntries);
            }

            remotelyControlledLeadframeLoadEntries = result;
        }

        public override string GetAutomationStartIndex()
        {
            // this enables proper overriding of the automation start index, but only for high-level automation
            // since this is the one that has the values passed to it
            return AutomationStartIndex ?? "0";
        }

        #endregion Public Overrides

        #region Public Static Methods

        #region navigation methods

        /// <summary>
        /// clean all progress reporting in the constructor, otherwise each runsettings need
        /// to clean it like runsettings.
        /// </summary>
        public static void StartExecute()
        {
            // stop reporting...
            // redirecting all progress to the MainWindow
            Utils.ClearReportProgress();
        }

        /// <summary>
        /// Moves to the next sibling by raising the last path element. Because
        /// FromIndexToIndexedEntryItem maps an out-of-range last value to the last child, the
        /// raised path resolves whenever the parent has children, e.g. [0, 2] with three children
        /// gives [0, 3].
        /// </summary>
        public static List<int> NextIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
        {
            if (index == null || indexcontainer == null)
            {
                return null;
            }

            // Works on a copy, so the caller's list is never changed, and the unchanged path is
            // returned when the new one does not resolve.
            var newindex = new List<int>(index);
            int indexvalue = newindex[newindex.Count - 1];
            newindex[newindex.Count - 1] = indexvalue + 1;

            if (FromIndexToIndexedEntryItem(indexcontainer, newindex) != null)
            {
                return newindex;
            }

            return index;
        }

        public static List<int> PreviousIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
        {
            if (index == null || indexcontainer == null)
            {
                return null;
            }

            var newindex = new List<int>(index);
            int indexvalue = newindex[newindex.Count - 1];
            // At 0 the last level is removed, stepping up to the parent, e.g. [1, 0] becomes [1].
            if (indexvalue > 0)
            {
                newindex[newindex.Count - 1] = indexvalue - 1;
            }
            else
            {
                newindex.RemoveAt(newindex.Count - 1);
            }

            var entry = FromIndexToIndexedEntryItem(indexcontainer, newindex);

            if (entry != null)
            {
                // When the step lands on a non-empty previous sibling container, the path descends
                // to its last child, e.g. [1] with three children becomes [1, 2], so moving
                // backwards enters containers at their end.
                if (indexvalue > 0 && entry is IndexedAutomationEntryContainer && (entry as IndexedAutomationEntryContainer).ContainerItems.Count > 0)
                {
                    newindex.Add((entry as IndexedAutomationEntryContainer).ContainerItems.Count - 1);
                }

                return newindex;
            }

            // A path that resolves to nothing leaves the position where it was.
            return index;
        }

        /// <summary>
        /// Finds the owning container through the entry's Item.GetParent(); null if the path or the
        /// Item does not resolve.
        /// </summary>
        private static AutomationEntryContainer FromIndexToIndexedEntryParent(IndexedAutomationEntryContainer indexcontainer, List<int> index)
        {
            var entry = FromIndexToIndexedEntryItem(indexcontainer, index);
            if (entry != null)
            {
                var automation = entry.Item;
                if (automation != null)
                {
                    return automation.GetParent();
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the path one level at a time. Each inner value must be in range and point to a
        /// container, or the loop breaks and null is returned. For the last value an out-of-range
        /// number yields the last child, or null when the container is empty. An empty path skips
        /// the loop and returns null. For example, [2, 5] where child 2 has three items returns its
        /// item at position 2.
        /// </summary>
        public static IndexedAutomationEntry FromIndexToIndexedEntryItem(IndexedAutomationEntryContainer indexcontainer, List<int> index)
        {
            IndexedAutomationEntry indexedentry = null;
            IndexedAutomationEntryContainer container = indexcontainer;
            if (container != null)
            {
                int end = index.Count - 1;
                for (int i = 0; i <= end; i++)
                {
                    int value = index[i];
                    if (i < end)
                    {
                        // all in between indices -> containers
                        if (value >= container.ContainerItems.Count)
                        {
                            break;
                        }

                        container = container.ContainerItems[value] as IndexedAutomationEntryContainer;
                        if (container == null)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // last index -> chamber or container
                        if (value < container.ContainerItems.Count)
                        {
                            indexedentry = container.ContainerItems[value];
                        }
                        else
                        {
                            // or the last itself
                            indexedentry = container.ContainerItems.LastOrDefault();
                        }
                    }
                }
            }

            return indexedentry;
        }

        /// <summary>
        /// Delete item from index, without updating the indices below.
        /// </summary>
        public static void DeleteItemFromIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
        {
            // Entry and parent are both resolved before removal, because removing from the parent
            // would change what the path points to.
            var entry = FromIndexToIndexedEntryItem(indexcontainer, index);
            var containerAutomation = FromIndexToIndexedEntryParent(indexcontainer, index);
            if (containerAutomation != null)
            {
                var itemindex = index[index.Count - 1];
                // Removal uses the last path element as the position within the parent's entries.
                containerAutomation.RemoveAutomationEntry(itemindex);
            }

            if (entry == null)
            {
                return;
            }
            else
            {
                // The resolved entry is disposed after it has left its parent.
                entry.Dispose();
            }
        }

        /// <summary>
        /// Returns a copy of the path without its last element, e.g. [1, 2] gives [1]; a
        /// single-level path has no parent index and yields null.
        /// </summary>
        private static List<int> GetParentIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
        {
            int end = index.Count - 1;

            if (end > 0)
            {
                var container = new List<int>(index);
                container.RemoveAt(end);
                return container;
            }

            return null;
        }

        #endregion navigation methods

        #endregion Public Static Methods

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls return early, so Item is cleared and
            // base.Dispose runs only once; Item is cleared only on the disposing path.
            if (_disposed)
            {
                return;
            }

                if (disposing)
                {
                    this.Item = null;
                }
                
            _disposed = true;
            base.Dispose(disposing);
        }

        #endregion Protected Methods
    }
}
