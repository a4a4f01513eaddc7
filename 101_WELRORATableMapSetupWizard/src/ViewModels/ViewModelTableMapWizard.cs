/*
 * WPF view model for a three-screen table map wizard: on the setup screen corner positions and
 * grid settings are recorded from the tester, on the run screen the grid is mapped, and on the
 * verify screen the grid is run again with the loaded map switched on. Commands built in the
 * constructor send button presses here, and this class reads the tester held by
 * TableMapWizardModel. Long work is handed to ITableMapWizardService together with one of two
 * ViewModelTableMapRun instances. Initialize must be called before any command runs, because it
 * supplies the service, the model and both run view models. Long actions run on the thread pool
 * and share one cancellation token source that is created for each action and released in its
 * finally block; Cancel and PauseIfRequested both read it. Pause, Continue and ManualConfirm
 * switch ShouldPause, and PauseIfRequested blocks its caller while that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.ReportGeneratorUtilsStimulSoft;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TableMapSetupWizard.Models;
using WELRORA.TableMapSetupWizard.Services;
using WELRORA.TableMapSetupWizard.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using RelayCommand = WELRORA.NuGet.MVVM.Commands.RelayCommand;
using DelegateCommand = WELRORA.NuGet.MVVM.Commands.DelegateCommand;

namespace WELRORA.TableMapSetupWizard.ViewModels
{
    /// <summary>
    /// Disposal releases only the cancellation token source; the service, the tester and the run
    /// view models are left untouched.
    /// </summary>
    public class ViewModelTableMapWizard : BindableBase, IDisposable
    {
        #region fields

        /// <summary>
        /// Assigned only in Initialize, so any command that reaches the service before that call
        /// throws NullReferenceException.
        /// </summary>
        private ITableMapWizardService _tableMapWizardService;
        #endregion

        #region commands

        /// <summary>
        /// Token source of the action currently running, or null when idle. PrepareCancelationToken
        /// replaces it and DisposeCancelationToken clears it, so GetCancelationToken returns null
        /// between actions.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceAnyAction = null;

        public ICommand CancelCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand ContinueCommand { get; private set; }
        public ICommand GoToPositionCommand { get; private set; }
        public ICommand LoadCommand { get; private set; }
        public ICommand LoadTableMapFileCommand { get; private set; }
        public ICommand ManualConfirmCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand PauseCommand { get; private set; }
        public ICommand PreviousCommand { get; private set; }
        public ICommand PrintReportCommand { get; private set; }
        public ICommand SetLowerLeftPositionCommand { get; private set; }
        public ICommand SetUpperRightPositionCommand { get; private set; }
        public ICommand RefreshOffsetCommand { get; private set; }
        public ICommand RefreshFlyHeightCommand { get; private set; }
        public ICommand RunTableMapCommand { get; private set; }
        public ICommand ShowMeasurementDataFromRunCommand { get; private set; }
        public ICommand ShowMeasurementDataFromVerifyCommand { get; private set; }
        public ICommand UpdateSelectedPositionCommand { get; private set; }
        public ICommand VerifyTableMapCommand { get; private set; }
        public ICommand ZeroRelativePositionsCommand { get; private set; }
        public ICommand StoreTablemapSettingsCommand { get; private set; }
        public ICommand ReloadTablemapSettingsCommand { get; private set; }
        #endregion

        #region properties

        /// <summary>
        /// Load, Next and Previous move between the three screen flags by clearing one and setting
        /// another. Each setter also raises NextButtonVisible, because that property's getter reads
        /// these flags.
        /// </summary>
        public bool TableMapSetupScreenEnabled
        {
            get { return GetProperty<bool>(); }
            set
            {
                this.SetProperty(value);
                RaisePropertyChanged(nameof(NextButtonVisible));
            }
        }

        public bool TableMapRunScreenEnabled
        {
            get { return GetProperty<bool>(); }
            set
            {
                this.SetProperty(value);
                RaisePropertyChanged(nameof(NextButtonVisible));
            }
        }
        public bool TableMapVerifyScreenEnabled
        {
            get { return GetProperty<bool>(); }
            set
            {
                this.SetProperty(value);
                RaisePropertyChanged(nameof(NextButtonVisible));
            }
        }
        /// <summary>
        /// Computed, not stored: true on the setup or run screen and false on the verify screen or
        /// when no screen is enabled. For example, setup=false, run=false, verify=true gives false.
        /// </summary>
        public bool NextButtonVisible
        {
            get
            {
                if (TableMapSetupScreenEnabled)
                {
                    return true;
                }
                if (TableMapRunScreenEnabled)
                {
                    return true;
                }
                return false;
            }
        }
        public bool SelectTableMapFileEnabled
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }
        public string XYTableMapDirectory
        {
            get { return GetProperty<string>(); }
            set { this.SetProperty(value); }
        }
        public string ReportDirectory
        {
            get { return GetProperty<string>(); }
            set { this.SetProperty(value); }
        }
        public string TableMapFileName
        {
            get { return GetProperty<string>(); }
            set { this.SetProperty(value); }
        }
        /// <summary>
        /// Set to true only by UpdateSelectedPosition for the length of its work, and cleared by
        /// that method and by Load; run and verify actions leave it alone.
        /// </summary>
        public bool TableMapRunOrVerifyBusy
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }

        /// <summary>
        /// Cleared at the start of AsyncRunTableMap and then set to the service's result. Next
        /// writes the map file when leaving the run screen only if this is true.
        /// </summary>
        public bool TableMapRunSuccessFull
        {
            get { return GetProperty<bool>(); }
            set
            {
                this.SetProperty(value);
                RaisePropertyChanged(nameof(NextButtonVisible));
            }
        }

        /// <summary>
        /// Reset to false before each verification and then set from the service's result;
        /// AsyncVerifyTableMap writes the map file only when it ends true.
        /// </summary>
        public bool TableMapVerificationSuccessFull
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }

        /// <summary>
        /// True only while PauseIfRequested is blocking its caller.
        /// </summary>
        public bool IsPaused
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }
        /// <summary>
        /// Set by AsyncPause and cleared by Continue. PauseIfRequested waits while it is true, and
        /// Cancel skips StopMotion while it is true.
        /// </summary>
        public bool ShouldPause
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }
        /// <summary>
        /// GoToPosition clears all four corner flags when it starts. Later it sets the flag of the
        /// chosen corner to the bool returned by the service's AsyncGoToPosition.
        /// </summary>
        public bool IsGoToPositionLowerLeftPressed
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }
        public bool IsGoToPositionLowerRightPressed
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }
        public bool IsGoToPositionUpperLeftPressed
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }
        public bool IsGoToPositionUpperRightPressed
        {
            get { return GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }
        public CameraVacuumSelectionViewModel CameraVacuumSelectionViewModel
        {
            get { return GetProperty<CameraVacuumSelectionViewModel>(); }
            set { this.SetProperty(value); }
        }
        /// <summary>
        /// TableMapWizardModel, TableMapRun and TableMapVerify are created in Initialize and are
        /// null before it.
        /// </summary>
        public TableMapModel TableMapWizardModel { get; private set; }
        public ViewModelTableMapRun TableMapRun { get; private set; }
        public ViewModelTableMapRun TableMapVerify { get; private set; }
        #endregion

        /// <summary>
        /// PauseIfRequested reads ShouldPause only through this method, both before it pauses and
        /// in its wait loop.
        /// </summary>
        protected bool IsPauseRequested()
        {
            return ShouldPause;
        }
        public ViewModelTableMapWizard() : base()
        {
            this.InitializeCommands();
        }

        private void InitializeCommands()
        {
            // RelayCommand wraps the parameterless handlers. Each DelegateCommand gets the
            // Action<object> that its factory returns when called once here, so the lambda itself
            // checks the parameter, which is a Window owner or a corner code such as "LL".
            this.CancelCommand = new RelayCommand(this.Cancel);
            this.CloseCommand = new DelegateCommand(this.Close());
            this.ContinueCommand = new RelayCommand(this.Continue);
            this.GoToPositionCommand = new DelegateCommand(this.GoToPosition());
            this.LoadCommand = new RelayCommand(this.Load);
            this.LoadTableMapFileCommand = new DelegateCommand(LoadTableMap());
            this.ManualConfirmCommand = new RelayCommand(this.ManualConfirm);
            this.NextCommand = new DelegateCommand(this.Next());
            this.PauseCommand = new RelayCommand(this.Pause);
            this.PreviousCommand = new RelayCommand(this.Previous);
            this.PrintReportCommand = new DelegateCommand(this.PrintReport());
            this.RefreshFlyHeightCommand = new RelayCommand(this.RefreshFlyHeight);
            this.RefreshOffsetCommand = new DelegateCommand(this.RefreshPosition());
            this.RunTableMapCommand = new DelegateCommand(this.RunTableMap());
            this.SetLowerLeftPositionCommand = new RelayCommand(this.SetLowerLeftPosition);
            this.SetUpperRightPositionCommand = new RelayCommand(this.SetUpperRightPosition);
            this.UpdateSelectedPositionCommand = new DelegateCommand(UpdateSelectedPosition());
            this.VerifyTableMapCommand = new DelegateCommand(VerifyTableMap());
            this.ZeroRelativePositionsCommand = new RelayCommand(ZeroRelativePositions);
            this.StoreTablemapSettingsCommand = new RelayCommand(this.StoreTablemapSettings);
            this.ReloadTablemapSettingsCommand = new RelayCommand(this.ReloadTablemapSettings);
        }

        internal void Initialize(ITableMapWizardService tableMapWizardService, ITester tester, IEnumerable<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator)
        {
            // The order matters: the service is stored before the two run view models are built
            // with it, and the model is built before its Tester is read.
            this._tableMapWizardService = tableMapWizardService;
            this.TableMapRun = new ViewModelTableMapRun(_tableMapWizardService, this);
            // Both run view models share the service and this wizard; only this one is flagged as
            // a verification run.
            this.TableMapVerify = new ViewModelTableMapRun(_tableMapWizardService, this) { VerificationRun = true };
            this.TableMapWizardModel = new TableMapModel(tester, stagePositionsWithCamera, userRightsEvaluator);
            // The explicit (IMoveApi) cast throws InvalidCastException when the tester is not null
            // and does not implement IMoveApi. A null tester gives null through ?.
            string tableMapDataFile = ((IMoveApi)TableMapWizardModel.Tester)?.LocationXYTableMapData;
            // An empty or null location keeps whatever TableMapFileName already held.
            if (!string.IsNullOrEmpty(tableMapDataFile))
            {
                this.TableMapFileName = tableMapDataFile;
            }
            // Built last because it takes the model created above.
            this.CameraVacuumSelectionViewModel = new CameraVacuumSelectionViewModel(this.TableMapWizardModel);
        }

        /// <summary>
        /// Nullable because no token source exists between actions, so callers get null instead of
        /// a token.
        /// </summary>
        public CancellationToken? GetCancelationToken()
        {
            return this._cancellationTokenSourceAnyAction?.Token;
        }

        /// <summary>
        /// Cancels the running action's token if there is one. StopMotion is called only when the
        /// machine reports busy and no pause is requested. While paused, the cancellation alone
        /// releases the wait loop in PauseIfRequested.
        /// </summary>
        protected virtual void Cancel()
        {
            this._cancellationTokenSourceAnyAction?.Cancel();

            ITester tester = TableMapWizardModel.Tester;
            if (!this.ShouldPause && tester.MachineBusy)
            {
                tester.StopMotion();
            }
        }

        /// <summary>
        /// Closes the Window passed as the command parameter; any other parameter, null included,
        /// is ignored.
        /// </summary>
        protected virtual Action<object> Close()
        {
            return new Action<object>((x) =>
            {
                if (x is Window owner)
                {
                    owner.Close();
                }
            });
        }

        /// <summary>
        /// Runs on the thread pool. EnableJoysticks(false, false) is called first and only then is
        /// ShouldPause cleared, so a caller blocked in PauseIfRequested resumes after that call
        /// returns.
        /// </summary>
        protected virtual void Continue()
        {
            Task.Run(() =>
            {
                TableMapWizardModel.Tester.EnableJoysticks(false, false);
                this.ShouldPause = false;
            });
        }

        #region GoToPosition
        /// <summary>
        /// Clears all four pressed flags at once, then starts a thread-pool task for the chosen
        /// corner. An unknown string only clears the flags, and a parameter that is not a string
        /// does nothing.
        /// </summary>
        protected virtual Action<object> GoToPosition()
        {
            return new Action<object>((x) =>
            {
                if (x is string param)
                {
                    IsGoToPositionLowerLeftPressed = false;
                    IsGoToPositionUpperLeftPressed = false;
                    IsGoToPositionLowerRightPressed = false;
                    IsGoToPositionUpperRightPressed = false;
                    switch (param)
                    {
                        case "LL":
                            Task.Run(async () =>
                            {
                                // The flag takes the service's bool result only after the awaited
                                // call completes, so it stays false while the move is in progress.
                                IsGoToPositionLowerLeftPressed = await this._tableMapWizardService.AsyncGoToPosition(TableMapWizardModel.CornerPositions.LowerLeftPositionAbsolute, this);
                            });
                            break;
                        case "UL":
                            Task.Run(async () =>
                            {
                                IsGoToPositionUpperLeftPressed = await this._tableMapWizardService.AsyncGoToPosition(TableMapWizardModel.CornerPositions.UpperLeftPositionAbsolute, this);
                            });
                            break;
                        case "UR":
                            Task.Run(async () =>
                            {
                                IsGoToPositionUpperRightPressed = await this._tableMapWizardService.AsyncGoToPosition(TableMapWizardModel.CornerPositions.UpperRightPositionAbsolute, this);
                            });
                            break;
                        case "LR":
                            Task.Run(async () =>
                            {
                                IsGoToPositionLowerRightPressed = await this._tableMapWizardService.AsyncGoToPosition(TableMapWizardModel.CornerPositions.LowerRightPositionAbsolute, this);
                            });
                            break;
                    }
                }
            });
        }
        #endregion

        #region Load
        /// <summary>
        /// Resets the wizard to the setup screen with no run, verification or busy state; the
        /// tester and the model are not changed.
        /// </summary>
        protected virtual void Load()
        {
            this.TableMapSetupScreenEnabled = true;
            this.TableMapRunScreenEnabled = false;
            this.TableMapVerifyScreenEnabled = false;
            this.TableMapRunSuccessFull = false;
            this.TableMapVerificationSuccessFull = false;
            this.TableMapRunOrVerifyBusy = false;
        }
        #endregion

        #region LoadTableMap
        /// <summary>
        /// Does nothing unless the parameter is a Window and XYTableMapDirectory is not empty. Any
        /// exception, including one raised while reading the chosen file, is shown in a plain
        /// message box.
        /// </summary>
        protected virtual Action<object> LoadTableMap()
        {
            return new Action<object>((x) =>
            {
                if (x is Window owner)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(XYTableMapDirectory))
                        {
                            if (owner != null)
                            {
                                // The first filter entry uses the resource extension and is
                                // preselected by FilterIndex 1; the second entry lists all files.
                                string ext = "file with XY table map data (*" + Resources.MultipleXYTableMapValuesFileExtension + ")|*" + Resources.MultipleXYTableMapValuesFileExtension;
                                ext += "|All files (*.*)|*.*";
                                OpenFileDialog openFileDialog = new OpenFileDialog
                                {
                                    Filter = ext,
                                    FilterIndex = 1,
                                    InitialDirectory = XYTableMapDirectory,
                                    FileName = Path.Combine(XYTableMapDirectory),
                                };
                                if (openFileDialog.ShowDialog().GetValueOrDefault())
                                {
                                    bool correctFile = false;
                                    // OpenFileDialog returns a rooted FileName, and Path.Combine
                                    // returns its second argument unchanged when that argument is
                                    // rooted. So tableMapFile is the selected path itself.
                                    string tableMapFile = Path.Combine(XYTableMapDirectory, openFileDialog.FileName);
                                    // All three checks must pass: the extension literal
                                    // ".tblmapex", a file name starting with "R_T_P", and at least
                                    // one entry in the file whose key text equals the text of the
                                    // selected stage position. Because && short-circuits, the file
                                    // is read only when the first two checks pass.
                                    if ((Path.GetExtension(tableMapFile) == ".tblmapex")
                                        && Path.GetFileName(openFileDialog.FileName).StartsWith("R_T_P")
                                        && (XYTableMapWithStagePositionEntriesHelper.FromFile(tableMapFile).Any(c => c.Key.ToString() == this.TableMapWizardModel.SelectedStagePosition.StagePosition.ToString())))
                                    {
                                        TableMapFileName = openFileDialog.FileName;
                                        correctFile = true;
                                    }
                                    // A rejected file leaves TableMapFileName as it was and only
                                    // shows a warning.
                                    if (!correctFile)
                                    {
                                        Utils.MessageBoxImpl.MessageBoxShow(owner, string.Format("{0} file is not a correct file. You should select the correct one !", tableMapFile), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.Message);
                    }
                }
            });
        }
        #endregion

        #region ManualConfirm
        /// <summary>
        /// Finds the offset entry for the current column and row of whichever run is on screen.
        /// LastOrDefault picks the newest entry when a position appears more than once. Continue is
        /// called in every case, even when no entry matched or neither run screen is enabled.
        /// </summary>
        protected virtual void ManualConfirm()
        {
            PositionOffset selectedPositionOffset = null;
            if (this.TableMapRunScreenEnabled)
            {
                selectedPositionOffset = TableMapRun.XYTableMapResults.PositionOffsets.LastOrDefault(p => p.Column == TableMapRun.RunColumnNr && p.Row == TableMapRun.RunRowNr);
            }
            else if (this.TableMapVerifyScreenEnabled)
            {
                selectedPositionOffset = TableMapVerify.XYTableMapResults.PositionOffsets.LastOrDefault(p => p.Column == TableMapVerify.RunColumnNr && p.Row == TableMapVerify.RunRowNr);
            }
            if (selectedPositionOffset != null)
            {
                var actualPositionOnStage = TableMapWizardModel.Tester.GetPositionRaw();
                // Position.SubtractOffset gets the stored target first and the actual raw stage
                // position second. Only x and y go into the stored Point.
                var calculatedNewOffset = Position.SubtractOffset(new Position(selectedPositionOffset.Position), actualPositionOnStage);

                selectedPositionOffset.Offset = new Point(calculatedNewOffset.x, calculatedNewOffset.y);
                // Clearing both failure flags marks the entry as resolved by hand before it is
                // added to that run's skipped positions below.
                selectedPositionOffset.FiducialNotFound = false;
                selectedPositionOffset.OutOfFocus = false;

                if (this.TableMapRunScreenEnabled)
                {
                    TableMapRun.AddToSkippedPositions(selectedPositionOffset);
                }
                else if (this.TableMapVerifyScreenEnabled)
                {
                    TableMapVerify.AddToSkippedPositions(selectedPositionOffset);
                }
            }
            this.Continue();
        }
        #endregion

        #region Next
        /// <summary>
        /// VerifyTableMapEnabledSelection runs first, so when no screen is enabled the setup flag
        /// is set and the same call moves on to the run screen. The verify screen has no next step.
        /// </summary>
        protected Action<object> Next()
        {
            return new Action<object>((x) =>
            {
                this.VerifyTableMapEnabledSelection();
                if (this.TableMapSetupScreenEnabled)
                {
                    this.TableMapSetupScreenEnabled = false;
                    this.TableMapRunScreenEnabled = true;
                }
                else if (this.TableMapRunScreenEnabled)
                {
                    this.TableMapRunScreenEnabled = false;
                    this.TableMapVerifyScreenEnabled = true;
                    // The map file is written only when leaving the run screen after a successful
                    // run and with a Window parameter; the screen switches either way.
                    if (this.TableMapRunSuccessFull && x is Window owner)
                    {
                        this._tableMapWizardService.WriteMapFile(owner, this.TableMapWizardModel.Tester, XYTableMapDirectory, this, TableMapRun);
                    }
                }
            });
        }
        #endregion

        #region Pause
        /// <summary>
        /// Starts AsyncPause through TaskServices without awaiting it, so the command returns at
        /// once.
        /// </summary>
        protected virtual void Pause()
        {
            TaskServices.RunTaskAsync(Utils45.GetNameOfCallingFunction(), AsyncPause).ConfigureAwait(false);
        }

        /// <summary>
        /// Mirror of Continue: EnableJoysticks(true, false) is called before ShouldPause is set.
        /// </summary>
        public Task AsyncPause()
        {
            return Task.Run(() =>
            {
                this.TableMapWizardModel.Tester.EnableJoysticks(true, false);
                this.ShouldPause = true;
            });
        }

        /// <summary>
        /// Blocks the calling thread with Thread.Sleep polling, so calling it on the dispatcher
        /// thread would freeze the UI. While the pause lasts the system state is
        /// AutoFocusReConfiguring, and it goes back to NormalOperation afterwards.
        /// </summary>
        public void PauseIfRequested()
        {
            if (IsPauseRequested())
            {
                this.TableMapWizardModel.Tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.AutoFocusReConfiguring);
                Trace.WriteLine(Resources.ProcessPauseInfo);
                this.IsPaused = true;
                // Polls every 100 ms. The loop ends when ShouldPause is cleared, when the action's
                // token is cancelled, or when no token source exists, so with no running action a
                // pause request returns after one check.
                while (IsPauseRequested() && (this._cancellationTokenSourceAnyAction != null && !this._cancellationTokenSourceAnyAction.IsCancellationRequested))
                {
                    Thread.Sleep(100);
                }

                this.IsPaused = false;
                Trace.WriteLine(Resources.ProcessResumeInfo);
                this.TableMapWizardModel.Tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.NormalOperation);
            }
        }
        #endregion

        #region PrintReport
        /// <summary>
        /// Shows a modal dialog filled in with the tester serial number and a fixed accuracy of 5.
        /// Only a confirmed dialog produces the report from the template file in ReportDirectory;
        /// otherwise a cancel message is reported.
        /// </summary>
        protected virtual Action<object> PrintReport()
        {
            return new Action<object>((x) =>
            {
                if (x is Window owner)
                {
                    PrintTablemapReport prt_t = new PrintTablemapReport();
                    PrintTableMapReportModel pTableModel = new PrintTableMapReportModel();
                    Window dlg = new ViewWindowReportPrintData();
                    ViewModelReportPrintData dc = new ViewModelReportPrintData();

                    pTableModel.TesterSerialNumber = TableMapWizardModel.Tester.SerialNumber;
                    pTableModel.TableMapAccuracyInMicron = 5;
                    dc.TableMapPrintData = pTableModel;
                    dlg.DataContext = dc;
                    dlg.Owner = owner;

                    dlg.ShowDialog();
                    if (dc.Confirmed)
                    {
                        prt_t.ShowReport(owner, ReportDirectory, "ReportTableMapCalibration.mrt", pTableModel);
                    }
                    else
                    {
                        Utils.ReportProgress("Cancel pressed for the report");
                    }
                }
            });
        }

        #endregion

        #region Previous
        /// <summary>
        /// Inverse of Next: verify goes back to run and run goes back to setup. On the setup screen
        /// nothing changes, and with no screen enabled VerifyTableMapEnabledSelection leaves the
        /// setup screen on.
        /// </summary>
        protected virtual void Previous()
        {
            VerifyTableMapEnabledSelection();
            if (this.TableMapRunScreenEnabled)
            {
                this.TableMapRunScreenEnabled = false;
                this.TableMapSetupScreenEnabled = true;
            }
            else if (this.TableMapVerifyScreenEnabled)
            {
                this.TableMapVerifyScreenEnabled = false;
                this.TableMapRunScreenEnabled = true;
            }
        }
        #endregion

        #region RefreshFlyHeight
        /// <summary>
        /// Only the z component of the raw position is kept as the fly height.
        /// </summary>
        protected virtual void RefreshFlyHeight()
        {
            TableMapWizardModel.RecordSettings.FlyHeight = TableMapWizardModel.Tester.GetPositionRaw().z;
        }
        #endregion

        #region RunTableMap
        /// <summary>
        /// Starts the run on the thread pool without awaiting it. WrapAroundJoyStickAsync surrounds
        /// the whole run, and the command returns at once.
        /// </summary>
        protected virtual Action<object> RunTableMap()
        {
            return new Action<object>((x) =>
            {
                if (x is Window owner)
                {
                    Task.Run(async () =>
                    {
                        await TableMapWizardModel.Tester.WrapAroundJoyStickAsync(async () => await AsyncRunTableMap(owner).ConfigureAwait(false)).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Steps in order: a fresh token source, the success flag cleared, settings written to
        /// XYTableMapDirectory, then the service run. StoreTablemapSettings catches its own
        /// exceptions, so a failed write does not stop the run. If the service throws,
        /// TableMapRunSuccessFull stays false; the token source is released either way.
        /// </summary>
        private async Task AsyncRunTableMap(Window owner)
        {
            try
            {
                PrepareCancelationToken();
                TableMapRunSuccessFull = false;
                StoreTablemapSettings();
                var returned = await this._tableMapWizardService.AsyncRunTableMap(this, TableMapRun, owner).ConfigureAwait(false);
                TableMapRunSuccessFull = returned;
            }
            finally
            {
                DisposeCancelationToken();
            }
        }

        /// <summary>
        /// Loads the map named by TableMapFileName from XYTableMapDirectory and enables it on the
        /// tester, with fixed waits of 1000 ms and 500 ms around that step. It then gives the
        /// verify view model the run's skipped positions and runs the verification.
        /// </summary>
        private async Task AsyncVerifyTableMap(Window owner)
        {
            // Cleared before the try, so an exception anywhere below leaves it false and the
            // finally block writes no file.
            TableMapVerificationSuccessFull = false;
            ITester tester = TableMapWizardModel.Tester;
            try
            {
                PrepareCancelationToken();
                await this._tableMapWizardService.AsyncLoadXYTableMap(tester, XYTableMapDirectory, TableMapFileName, Resources.MultipleXYTableMapValuesFileExtension);
                await Task.Delay(1000);
                this._tableMapWizardService.EnableXYTableMap(true, TableMapWizardModel.Tester);
                await Task.Delay(500);
                TableMapVerify.SetSkippedPositions(TableMapRun.GetSkippedPositions());
                var returned = await this._tableMapWizardService.AsyncRunTableMap(this, TableMapVerify, owner).ConfigureAwait(false);
                TableMapVerificationSuccessFull = returned;
            }
            finally
            {
                // The map is always disabled again after verification. The file is written only
                // after success, and it holds the verify results.
                DisposeCancelationToken();
                this._tableMapWizardService.EnableXYTableMap(false, TableMapWizardModel.Tester);
                if (TableMapVerificationSuccessFull)
                {
                    this._tableMapWizardService.WriteMapFile(owner, tester, XYTableMapDirectory, this, TableMapVerify);
                }
            }
        }
        #endregion

        #region SetLowerLeftPosition
        /// <summary>
        /// The raw stage position becomes the lower-left grid position, and a separate Position
        /// instance built from it becomes the absolute lower-left corner.
        /// </summary>
        protected virtual void SetLowerLeftPosition()
        {
            TableMapWizardModel.CornerPositions.LowerLeftPositionGrid = TableMapWizardModel.Tester.GetPositionRaw();
            this.TableMapWizardModel.CornerPositions.LowerLeftPositionAbsolute = new Position(this.TableMapWizardModel.CornerPositions.LowerLeftPositionGrid);
            TableMapWizardModel.CornerPositions.IsLowerLeftPositionSet = true;
            UpdateCornerpositionsAndGridData();
        }
        #endregion

        #region SetUpperRightPosition
        /// <summary>
        /// Unlike the lower-left corner, only the absolute upper-right position is stored. The grid
        /// is rebuilt once both corners are set.
        /// </summary>
        protected virtual void SetUpperRightPosition()
        {
            TableMapWizardModel.CornerPositions.UpperRightPositionAbsolute = TableMapWizardModel.Tester.GetPositionRaw();
            TableMapWizardModel.CornerPositions.IsUpperRightPositionSet = true;
            UpdateCornerpositionsAndGridData();
        }
        #endregion

        #region UpdateCornerpositionsAndGridData
        /// <summary>
        /// Acts only after both corners are set; either setter alone just records its corner. Rows
        /// and columns come from the two absolute corners. The grid is then laid out with the
        /// effective pitch, (1 + skip count) × pitch in micron, divided by 1000000. For example, a
        /// skip count of 1 with a 500 micron pitch gives 1000 before the division.
        /// </summary>
        protected virtual void UpdateCornerpositionsAndGridData()
        {
            if (TableMapWizardModel.CornerPositions.IsLowerLeftPositionSet && TableMapWizardModel.CornerPositions.IsUpperRightPositionSet)
            {
                TableMapWizardModel.TableSettings.UpdateRowsAndColumns(TableMapWizardModel.CornerPositions.LowerLeftPositionAbsolute, TableMapWizardModel.CornerPositions.UpperRightPositionAbsolute);
                TableMapWizardModel.CornerPositions.UpdateGridPositionsWithPitchAndDimensions(TableMapWizardModel.TableSettings.Columns, TableMapWizardModel.TableSettings.Rows, (1 + TableMapWizardModel.TableSettings.PitchSkipXCount) * TableMapWizardModel.TableSettings.PitchXSizeInMicron / 1000000, (1 + TableMapWizardModel.TableSettings.PitchSkipYCount) * TableMapWizardModel.TableSettings.PitchYSizeInMicron / 1000000);

                // The position count is columns × rows, for example 4 × 3 = 12, and verification
                // gets the same count.
                TableMapRun.NrPositionsToCheck = TableMapWizardModel.TableSettings.Columns * TableMapWizardModel.TableSettings.Rows;
                TableMapVerify.NrPositionsToCheck = TableMapRun.NrPositionsToCheck;
            }
        }
        #endregion

        #region VerifyTableMap
        /// <summary>
        /// Same launch pattern as RunTableMap, but it drives AsyncVerifyTableMap.
        /// </summary>
        protected virtual Action<object> VerifyTableMap()
        {
            return new Action<object>((x) =>
            {
                if (x is Window owner)
                {
                    Task.Run(async () =>
                    {
                        await TableMapWizardModel.Tester.WrapAroundJoyStickAsync(async () => await AsyncVerifyTableMap(owner).ConfigureAwait(false)).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                }
            });
        }

        #region CancelationToken
        /// <summary>
        /// Repeated calls do no harm: the second call finds null and does nothing.
        /// </summary>
        internal void DisposeCancelationToken()
        {
            this._cancellationTokenSourceAnyAction?.Dispose();
            this._cancellationTokenSourceAnyAction = null;
        }

        /// <summary>
        /// Any existing source is disposed before a new one is made, so only one action's token is
        /// held at a time. An earlier action still running can no longer be cancelled through
        /// Cancel.
        /// </summary>
        internal void PrepareCancelationToken()
        {
            DisposeCancelationToken();
            this._cancellationTokenSourceAnyAction = new CancellationTokenSource();
        }

        #endregion

        #region RefreshPosition
        /// <summary>
        /// Overwrites the named absolute corner with the raw stage position. UpdateOffsets is then
        /// called for any string parameter, even one that matches no case; rows, columns and the
        /// grid are not recalculated here.
        /// </summary>
        protected virtual Action<object> RefreshPosition()
        {
            return new Action<object>((x) =>
            {
                ITester tester = this.TableMapWizardModel.Tester;
                if (x is string param)
                {
                    switch (param)
                    {
                        case "LL":
                            TableMapWizardModel.CornerPositions.LowerLeftPositionAbsolute = tester.GetPositionRaw();
                            break;
                        case "UL":
                            TableMapWizardModel.CornerPositions.UpperLeftPositionAbsolute = tester.GetPositionRaw();
                            break;
                        case "UR":
                            TableMapWizardModel.CornerPositions.UpperRightPositionAbsolute = tester.GetPositionRaw();
                            break;
                        case "LR":
                            TableMapWizardModel.CornerPositions.LowerRightPositionAbsolute = tester.GetPositionRaw();
                            break;
                    }
                    TableMapWizardModel.CornerPositions.UpdateOffsets();
                }
            });
        }
        #endregion

        #region UpdateSelectedPosition
        /// <summary>
        /// Marks the wizard busy and creates a token source before entering
        /// WrapAroundJoyStickAsync. Inside, the screen flags at that moment decide between the run
        /// and verify view models, and on any other screen nothing is updated. The finally block
        /// clears busy and the token even when the service throws.
        /// </summary>
        protected Action<object> UpdateSelectedPosition()
        {
            return new Action<object>((x) =>
            {
                if (x is Window owner)
                {
                    Task.Run(async () =>
                    {
                        this.TableMapRunOrVerifyBusy = true;
                        PrepareCancelationToken();
                        try
                        {
                            await TableMapWizardModel.Tester.WrapAroundJoyStickAsync(async () =>
                            {
                                if (this.TableMapRunScreenEnabled)
                                {
                                    await this._tableMapWizardService.AsyncUpdateSelectedPosition(owner, this, this.TableMapRun).ConfigureAwait(false);
                                }
                                else if (this.TableMapVerifyScreenEnabled)
                                {
                                    await this._tableMapWizardService.AsyncUpdateSelectedPosition(owner, this, this.TableMapVerify).ConfigureAwait(false);
                                }
                            }).ConfigureAwait(false);
                        }
                        finally
                        {
                            this.TableMapRunOrVerifyBusy = false;
                            DisposeCancelationToken();
                        }
                    }).ConfigureAwait(false);
                }

            });
        }
        #endregion

        #region VerifyTableMapEnabledSelection
        /// <summary>
        /// Falls back to the setup screen when no screen is enabled; any other combination of flags
        /// is left as it is.
        /// </summary>
        private void VerifyTableMapEnabledSelection()
        {
            if ((this.TableMapSetupScreenEnabled == false) && (this.TableMapRunScreenEnabled == false) && (this.TableMapVerifyScreenEnabled == false))
            {
                this.TableMapSetupScreenEnabled = true;
            }
        }
        #endregion

        #region ZeroRelativePositions
        /// <summary>
        /// Calls ResetRelativePositions on the tester; no model values are touched.
        /// </summary>
        protected virtual void ZeroRelativePositions()
        {
            TableMapWizardModel.Tester.ResetRelativePositions();
        }


        #endregion
        #endregion

        #region StoreTablemapSettings

        /// <summary>
        /// Writes the current model settings to XYTableMapDirectory. Exceptions are shown in a
        /// message box instead of being thrown, so AsyncRunTableMap can call this without its own
        /// handler.
        /// </summary>
        protected void StoreTablemapSettings()
        {
            try
            {
                _tableMapWizardService.WriteSettingsToFile(XYTableMapDirectory, TableMapWizardModel);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Counterpart of StoreTablemapSettings: reads into the existing TableMapWizardModel and
        /// handles errors the same way.
        /// </summary>
        protected void ReloadTablemapSettings()
        {
            try
            {
                _tableMapWizardService.LoadSettingsFromFile(XYTableMapDirectory, TableMapWizardModel);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }


        #endregion

        #region IDisposable Support
        /// <summary>
        /// Called with true, it disposes the token source; called with false, it does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancellationTokenSourceAnyAction?.Dispose();
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // This class declares no finalizer, so the call only matters for a derived class that
            // declares one.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
