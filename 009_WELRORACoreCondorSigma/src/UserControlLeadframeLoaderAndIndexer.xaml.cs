/*
 * Lets an operator manage leadframe, magazine and leadframe-handling parameter sets through the
 * core's LeadframeLoader and run loader, indexer and workholder actions from buttons. The
 * two-argument constructor wires everything: it makes the core the DataContext, and its Loaded
 * handler fills the lists and selections that RefreshLeadframeParameters later rebuilds after
 * every add, edit, remove or import. Edits that touch the set the machine last used lead to
 * OnChange_LeadframeParameters_MagazineParameters_Or_ParametersHandlingleadframe, which
 * re-prepares the equipment and recomputes ExpectedPositionRightEdgeLeadframe; index changes and
 * the core's right-edge event recompute PositionMaskOverSelectedIndex. Machine actions run on
 * background tasks, and the cancellable ones share CancellationTokenSourceAnyAction with the
 * Cancel button.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.LeadframeDatastructures;
using WELRORA.SigmaInterfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
    public partial class UserControlLeadframeLoaderAndIndexer : UserControlNotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Its level comes from the application's trace switch configuration under the name
        /// "logCalculationsLeadframe". TraceVerbose is true only at level Verbose, and that flag is
        /// passed into the mask-position calculation.
        /// </summary>
        private static readonly TraceSwitch tsCalculationsLeadframe = new TraceSwitch("logCalculationsLeadframe", string.Empty);

        /// <summary>
        /// Holds the same object as CoreCondorSigma, seen through IServicesForAutomation; the
        /// two-argument constructor assigns it once. Within this class it is used only by
        /// btnMoveIndexToTargetPosition_Click.
        /// </summary>
        private readonly IServicesForAutomation servicesForAutomation;

        #region Stored in Settings

        /// <summary>
        /// Both names are filled from the loader's setup-for leadframe and magazine, in the
        /// constructor and again after btnAdjustMachineToSelectedLeadframe_Click. Nothing in this
        /// class reads them back.
        /// </summary>
        private string _selectedLeadframeType;
        private string _selectedCarrierType;

        #endregion //Stored in Settings

        private IUserRightsEvaluator _userRightsEvaluator;
        private CoreCondorSigma _coreCondorSigma;
        /// <summary>
        /// The source of the cancellable action that started most recently, or null when none is
        /// running. btnCancel_Click and the Unloaded handler cancel whatever it holds at that
        /// moment.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceAnyAction;
        private ObservableCollection<LeadframeParameters> _leadframes;
        private ObservableCollection<MagazineParameters> _magazines;
        private LeadframeParameters _selectedLeadframe;
        private MagazineParameters _selectedMagazineParameters;
        private ParametersForHandlingLeadframes _selectedParametersForHandlingLeadframe;

        private int _selectedIndex;
        /// <summary>
        /// Holds the result of CalculateExpectedPositionRightEdgeLeadframe. It keeps its last value
        /// when the handling parameters are missing or the calculation throws.
        /// </summary>
        private double _expectedPositionRightEdgeLeadframe;
        /// <summary>
        /// Holds the last result of CalculatePositionMask for SelectedIndex. It is not updated when
        /// that calculation throws.
        /// </summary>
        private double _positionMaskOverSelectedIndex;

        #endregion //Fields

        #region Properties

        #region Stored in Settings

        /// <summary>
        /// Raises PropertyChanged only when the string really changes, so setting it again to the
        /// same name notifies nothing.
        /// </summary>
        public string SelectedLeadframeType
        {
            get
            {
                return _selectedLeadframeType;
            }

            set
            {
                if (_selectedLeadframeType != value)
                {
                    _selectedLeadframeType = value;
                    OnPropertyChanged(nameof(SelectedLeadframeType));
                }
            }
        }

        public string SelectedCarrierType
        {
            get
            {
                return _selectedCarrierType;
            }

            set
            {
                if (_selectedCarrierType != value)
                {
                    _selectedCarrierType = value;
                    OnPropertyChanged(nameof(SelectedCarrierType));
                }
            }
        }

        #endregion //Stored in Settings

        /// <summary>
        /// Reads and writes Settings.Default directly rather than a field, so the value survives a
        /// restart. btnMoveIndexToTargetPosition_Click reads it as the target X position.
        /// </summary>
        public double XPositionCurrentlySelectedIndex
        {
            get { return Settings.Default.TargetPositionXLeadframe; }
            set
            {
                // Compares the doubles exactly. Only a real change writes and saves the settings
                // file, so repeated bindings with the same value cost no disk write.
                if (Settings.Default.TargetPositionXLeadframe != value)
                {
                    Settings.Default.TargetPositionXLeadframe = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(XPositionCurrentlySelectedIndex));
                }
            }
        }

        /// <summary>
        /// Within this class it is only assigned, in the constructor. The private setter keeps
        /// callers outside the class from replacing it.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return _userRightsEvaluator;
            }

            private set
            {
                if (!ReferenceEquals(_userRightsEvaluator, value))
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged(nameof(UserRightsEvaluator));
                }
            }
        }

        public CoreCondorSigma CoreCondorSigma
        {
            get
            {
                return _coreCondorSigma;
            }

            set
            {
                if (!ReferenceEquals(_coreCondorSigma, value))
                {
                    _coreCondorSigma = value;
                    OnPropertyChanged(nameof(CoreCondorSigma));
                }
            }
        }

        /// <summary>
        /// The setter is public and raises PropertyChanged. It is written on the UI thread when an
        /// action starts and may be written again from a pool thread in that action's finally
        /// block, because those awaits use ConfigureAwait(false).
        /// </summary>
        public CancellationTokenSource CancellationTokenSourceAnyAction
        {
            get
            {
                return _cancellationTokenSourceAnyAction;
            }

            set
            {
                if (!ReferenceEquals(_cancellationTokenSourceAnyAction, value))
                {
                    _cancellationTokenSourceAnyAction = value;
                    OnPropertyChanged(nameof(CancellationTokenSourceAnyAction));
                }
            }
        }

        /// <summary>
        /// The guard compares references, so only a different collection instance raises
        /// PropertyChanged. Changes inside the same ObservableCollection are reported by the
        /// collection itself.
        /// </summary>
        public ObservableCollection<LeadframeParameters> Leadframes
        {
            get
            {
                return _leadframes;
            }

            set
            {
                if (!ReferenceEquals(_leadframes, value))
                {
                    _leadframes = value;
                    OnPropertyChanged(nameof(Leadframes));
                }
            }
        }

        public ObservableCollection<MagazineParameters> Magazines
        {
            get
            {
                return _magazines;
            }

            set
            {
                if (!ReferenceEquals(_magazines, value))
                {
                    _magazines = value;
                    OnPropertyChanged(nameof(Magazines));
                }
            }
        }

        /// <summary>
        /// Keeps a PropertyChanged subscription on exactly one leadframe, the current selection.
        /// Each change of a member of that instance runs SelectedLeadframe_PropertyChanged, which
        /// may re-prepare the equipment.
        /// </summary>
        public LeadframeParameters SelectedLeadframe
        {
            get
            {
                return _selectedLeadframe;
            }

            set
            {
                if (!ReferenceEquals(_selectedLeadframe, value))
                {
                    // Detaches from the previous selection first, so edits to a leadframe that is
                    // no longer selected stop triggering re-preparation.
                    if (_selectedLeadframe != null)
                    {
                        _selectedLeadframe.PropertyChanged -= SelectedLeadframe_PropertyChanged;
                    }

                    _selectedLeadframe = value;
                    OnPropertyChanged(nameof(SelectedLeadframe));

                    // Setting null clears the selection without subscribing to anything; any
                    // exception while subscribing goes to Utils.HandleException rather than to the
                    // caller.
                    try
                    {
                        if (_selectedLeadframe != null)
                        {
                            _selectedLeadframe.PropertyChanged += SelectedLeadframe_PropertyChanged;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
            }
        }

        public MagazineParameters SelectedMagazineParameters
        {
            get
            {
                return _selectedMagazineParameters;
            }

            set
            {
                if (!ReferenceEquals(_selectedMagazineParameters, value))
                {
                    _selectedMagazineParameters = value;
                    OnPropertyChanged(nameof(SelectedMagazineParameters));
                }
            }
        }

        public ParametersForHandlingLeadframes SelectedParametersForHandlingLeadframe
        {
            get
            {
                return _selectedParametersForHandlingLeadframe;
            }

            set
            {
                if (!ReferenceEquals(_selectedParametersForHandlingLeadframe, value))
                {
                    _selectedParametersForHandlingLeadframe = value;
                    OnPropertyChanged(nameof(SelectedParametersForHandlingLeadframe));
                }
            }
        }

        /// <summary>
        /// Persisted in Settings.Default and saved on each change. btnLoadLeadframe_Click reads it
        /// inside the background task, so it uses the value current when the task runs.
        /// </summary>
        public int SelectedSlot
        {
            get
            {
                return Settings.Default.LeadFrameDefaultSlotNumber;
            }

            set
            {
                if (Settings.Default.LeadFrameDefaultSlotNumber != value)
                {
                    Settings.Default.LeadFrameDefaultSlotNumber = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(SelectedSlot));
                }
            }
        }

        /// <summary>
        /// Changing the index notifies bindings first and then recomputes
        /// PositionMaskOverSelectedIndex for the new index.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }

            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    OnPropertyChanged(nameof(SelectedIndex));
                    // Runs only on a real change; setting the same index again leaves the mask
                    // position untouched.
                    OnChange_SelectedIndex();
                }
            }
        }

        /// <summary>
        /// Written only by the OnChange methods after a recipe or handling-parameter change; the
        /// double is compared exactly.
        /// </summary>
        public double ExpectedPositionRightEdgeLeadframe
        {
            get
            {
                return _expectedPositionRightEdgeLeadframe;
            }

            set
            {
                if (_expectedPositionRightEdgeLeadframe != value)
                {
                    _expectedPositionRightEdgeLeadframe = value;
                    OnPropertyChanged(nameof(ExpectedPositionRightEdgeLeadframe));
                }
            }
        }

        /// <summary>
        /// Written by OnChange_SelectedIndex and OnChange_LastPositionRightEdgeLeadframeUpdated,
        /// both through CalculatePositionMask.
        /// </summary>
        public double PositionMaskOverSelectedIndex
        {
            get
            {
                return _positionMaskOverSelectedIndex;
            }

            set
            {
                if (_positionMaskOverSelectedIndex != value)
                {
                    _positionMaskOverSelectedIndex = value;
                    OnPropertyChanged(nameof(PositionMaskOverSelectedIndex));
                }
            }
        }

        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Only builds the XAML-defined elements. CoreCondorSigma, the services field and the
        /// Loaded and Unloaded handlers stay unset; the two-argument constructor is the one that
        /// wires the control.
        /// </summary>
        public UserControlLeadframeLoaderAndIndexer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects a non-null coreCondorSigma: it is dereferenced in the Loaded handler and
        /// assigned to the services field, so the core object must also implement
        /// IServicesForAutomation.
        /// </summary>
        public UserControlLeadframeLoaderAndIndexer(CoreCondorSigma coreCondorSigma, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            // Bindings without an explicit source resolve against the core object, not against
            // this control's own properties.
            this.DataContext = coreCondorSigma;

            this.CoreCondorSigma = coreCondorSigma;
            this.servicesForAutomation = coreCondorSigma;
            this.UserRightsEvaluator = userRightsEvaluator;

            // Loading happens here instead of in the constructor. Loaded can fire more than once,
            // and each time it subscribes to the core event and rereads lists and selections;
            // Unloaded undoes the subscription so the pairs stay balanced.
            Loaded += (s, e) =>
            {
                try
                {
                    // The core raises this event when the measured right edge changes, and the
                    // handler then recomputes the mask position for the current index.
                    this.CoreCondorSigma.LastPositionRightEdgeLeadframeUpdated += CoreCondorSigma_LastPositionRightEdgeLeadframeUpdated;

                    // The `as` casts turn anything that is not the concrete ObservableCollection
                    // or parameter type into null. The lists are set before the selections so the
                    // selected items can match list entries.
                    Leadframes = coreCondorSigma.LeadframeLoader.GetLeadframeParameters() as ObservableCollection<LeadframeParameters>;
                    Magazines = coreCondorSigma.LeadframeLoader.GetMagazineParameters() as ObservableCollection<MagazineParameters>;
                    // Assigning through the property also subscribes to the selected leadframe's
                    // PropertyChanged.
                    SelectedLeadframe = coreCondorSigma.LeadframeLoader.LeadframeParametersMachineIsSetupFor as LeadframeParameters;
                    SelectedMagazineParameters = coreCondorSigma.LeadframeLoader.MagazineParametersMachineIsSetupFor as MagazineParameters;
                    SelectedParametersForHandlingLeadframe = coreCondorSigma.LeadframeLoader.LeadframeParametersForHandling as ParametersForHandlingLeadframes;
                }
                catch (NoLeadframeTypeSelectedException ex)
                {
                    // Raised when the machine has no leadframe type chosen yet. Whatever was
                    // assigned before the throwing line stays assigned and the rest is skipped.
                    Utils.HandleExpectedException(ex);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };

            // Unsubscribes from the core, cancels any running cancellable action and detaches from
            // the selected leadframe. The running action's own finally block still disposes its
            // source.
            Unloaded += (s, e) =>
            {
                try
                {
                    this.CoreCondorSigma.LastPositionRightEdgeLeadframeUpdated -= CoreCondorSigma_LastPositionRightEdgeLeadframeUpdated;
                    // Clearing the property after Cancel lets the running action's finally block
                    // see that it no longer owns the property, so it only disposes its source.
                    CancellationTokenSourceAnyAction?.Cancel();
                    CancellationTokenSourceAnyAction = null;
                    // Works on the field directly, so _selectedLeadframe keeps its value and no
                    // PropertyChanged is raised.
                    if (_selectedLeadframe != null) _selectedLeadframe.PropertyChanged -= SelectedLeadframe_PropertyChanged;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };

            // Initialize the properties that are stored in Settings
            SelectedLeadframeType = CoreCondorSigma?.LeadframeLoader?.LeadframeParametersMachineIsSetupFor?.Name;
            // Each null-conditional step yields null when the core, its loader or the setup-for
            // parameters are absent, and that null is stored as the name.
            SelectedCarrierType = CoreCondorSigma?.LeadframeLoader?.MagazineParametersMachineIsSetupFor?.Name;
        }

        #endregion //Constructors

        #region Private Methods

        /// <summary>
        /// Runs on whatever thread the core raises the event from and hands the work to
        /// OnChange_LastPositionRightEdgeLeadframeUpdated.
        /// </summary>
        private void CoreCondorSigma_LastPositionRightEdgeLeadframeUpdated(object sender, EventArgs e)
        {
            OnChange_LastPositionRightEdgeLeadframeUpdated();
        }

        /// <summary>
        /// Returns true when the loader is null or reports IsAdjustable, false only for a present,
        /// non-adjustable loader. The edit dialogs receive it to decide what they show.
        /// </summary>
        private bool ShowValuesForAutomaticallyAdjustableLoader()
        {
            ILeadframeLoader leadframeLoader = CoreCondorSigma.LeadframeLoader;
            return leadframeLoader == null || leadframeLoader.IsAdjustable;
        }

        /// <summary>
        /// Throws ArgumentNullException when no leadframe or no handling parameters are selected;
        /// both callers catch it and pass it to Utils.HandleException, so the mask position keeps
        /// its old value.
        /// </summary>
        private double CalculatePositionMask(double positionRightEdgeLeadframe, int index)
        {
            if (SelectedLeadframe == null) throw new ArgumentNullException(nameof(SelectedLeadframe));
            if (SelectedParametersForHandlingLeadframe == null) throw new ArgumentNullException(nameof(SelectedParametersForHandlingLeadframe));

            // The leadframe object does the geometry itself from the element index, the right-edge
            // position and three handling values: the sensor-to-mask distance, the
            // mask-bigger-than-stage setting and the mask width. The trace flag makes it log the
            // steps.
            return SelectedLeadframe.CalculateStagePositionMiddleOfMaskOverMiddleOfElement(index, positionRightEdgeLeadframe, SelectedParametersForHandlingLeadframe.DistanceFromSensorToHeartOfMask, SelectedParametersForHandlingLeadframe.MaskBiggerThanStage, SelectedParametersForHandlingLeadframe.MaskWidth, tsCalculationsLeadframe.TraceVerbose);
        }

        /// <summary>
        /// Uses the name of the leadframe set the machine last used, not SelectedLeadframe, so the
        /// result follows the machine setup even while another set is selected.
        /// </summary>
        private double CalculateExpectedPositionRightEdgeLeadframe()
        {
            ILeadframeLoader leadframeLoader = CoreCondorSigma.LeadframeLoader;
            return CalculateExpectedPositionRightEdgeLeadframe(leadframeLoader.NameOfLastLeadframeParameters);
        }

        /// <summary>
        /// Looks the set up by name and gives only its LeadframeLength to the handling parameters,
        /// which compute the expected right-edge position from it. Throws when no handling
        /// parameters are selected.
        /// </summary>
        private double CalculateExpectedPositionRightEdgeLeadframe(string nameLeadframeParameters)
        {
            if (SelectedParametersForHandlingLeadframe == null) throw new ArgumentNullException(nameof(SelectedParametersForHandlingLeadframe));

            // The lookup result is dereferenced directly, so a name the loader cannot resolve
            // fails here and the caller's catch block handles it.
            ILeadframeParameters leadframeParameters = CoreCondorSigma.LeadframeLoader.LookupLeadframeParameters(nameLeadframeParameters);

            return SelectedParametersForHandlingLeadframe.CalculateExpectedPositionRightEdgeLeadframe(leadframeParameters.LeadframeLength);
        }

        /// <summary>
        /// Runs on every property change of the selected set and re-prepares the equipment when
        /// the selected set is the one the machine last used.
        /// </summary>
        private void SelectedLeadframe_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Utils45.LogStartBackgroundTask(functionBackgroundTask: "SelectedLeadframe_PropertyChanged");
            try
            {
                ILeadframeLoader leadframeLoader = CoreCondorSigma.LeadframeLoader;
                // Uses SelectedLeadframe rather than the sender; they are the same object, because
                // the handler is attached only to the current selection.
                if (RecipeParametersShouldBeUpdated(SelectedLeadframe.Name, leadframeLoader.NameOfLastLeadframeParameters))
                {
                    OnChange_LeadframeParameters_MagazineParameters_Or_ParametersHandlingleadframe(recipeParametersChanged: true);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// With recipeParametersChanged true it re-prepares the equipment and then recomputes the
        /// expected right edge; with false it only recomputes. A missing leadframe type is treated
        /// as expected, and other failures go to Utils.HandleException.
        /// </summary>
        private void OnChange_LeadframeParameters_MagazineParameters_Or_ParametersHandlingleadframe(bool recipeParametersChanged)
        {
            Utils45.LogFunctionCall($"{nameof(recipeParametersChanged)}: {recipeParametersChanged}");
            try
            {
                if (recipeParametersChanged)
                {
                    // Prepares for the set the machine last used, without feeding a carrier and
                    // with the work holder adjusted, inside the core's WrapAroundJoyStick call.
                    CoreCondorSigma.WrapAroundJoyStick(() => CoreCondorSigma.LeadframeLoadingAlgorithm.PrepareEquipmentForLeadframe(CoreCondorSigma.LeadframeLoader.NameOfLastLeadframeParameters, shouldFeedCarrier: false, workHolderNeedsToBeAdjusted: true));
                }

                // Without handling parameters no expected position can be computed, so
                // ExpectedPositionRightEdgeLeadframe keeps its previous value.
                if (SelectedParametersForHandlingLeadframe != null)
                {
                    ExpectedPositionRightEdgeLeadframe = CalculateExpectedPositionRightEdgeLeadframe();
                }
            }
            catch (NoLeadframeTypeSelectedException ex)
            {
                Utils.HandleExpectedException(ex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Prepares the equipment for the named set and then recomputes the expected right edge
        /// from that same name. Any failure goes to Utils.HandleException.
        /// </summary>
        private void OnChange_Leadframe(string nameOfNewLeadframe)
        {
            Utils45.LogFunctionCall($@"nameOfNewLeadframe: '{nameOfNewLeadframe}'");

            try
            {
                // A null loading algorithm is reported as an error without throwing, so execution
                // still goes on to the position recalculation below.
                if (CoreCondorSigma.LeadframeLoadingAlgorithm == null) Utils.ReportError(new ErrorLoadingLeadframeException(@"Leadframe loading algorithm is null", SubstrateLoadingErrors.LeadframeLoadingAlgorithmIsNull));
                else CoreCondorSigma.LeadframeLoadingAlgorithm.PrepareEquipmentForLeadframe(nameOfNewLeadframe, shouldFeedCarrier: false, workHolderNeedsToBeAdjusted: true);
                // The calculation uses the name passed in, not NameOfLastLeadframeParameters, so
                // it reflects the set just requested.
                if (SelectedParametersForHandlingLeadframe != null)
                {
                    ExpectedPositionRightEdgeLeadframe = CalculateExpectedPositionRightEdgeLeadframe(nameOfNewLeadframe);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Recomputes the mask position from the core's last measured right edge and the new index;
        /// failures, such as a missing selection, are passed to Utils.HandleException.
        /// </summary>
        private void OnChange_SelectedIndex()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                PositionMaskOverSelectedIndex = CalculatePositionMask(CoreCondorSigma.LastPositionRightEdgeLeadframe, SelectedIndex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Same computation as OnChange_SelectedIndex, triggered by a new right-edge measurement
        /// instead of a new index.
        /// </summary>
        private void OnChange_LastPositionRightEdgeLeadframeUpdated()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                PositionMaskOverSelectedIndex = CalculatePositionMask(CoreCondorSigma.LastPositionRightEdgeLeadframe, SelectedIndex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Rereads both lists and all three selections from the loader. Callers that want a
        /// different selection afterwards, such as the edited copy, must set it after this call,
        /// because this resets SelectedLeadframe and SelectedMagazineParameters to the setup-for
        /// instances.
        /// </summary>
        private void RefreshLeadframeParameters()
        {
            Leadframes = CoreCondorSigma.LeadframeLoader.GetLeadframeParameters() as ObservableCollection<LeadframeParameters>;
            Magazines = CoreCondorSigma.LeadframeLoader.GetMagazineParameters() as ObservableCollection<MagazineParameters>;
            // Going through the property moves the PropertyChanged subscription to the loader's
            // setup-for leadframe.
            SelectedLeadframe = CoreCondorSigma.LeadframeLoader.LeadframeParametersMachineIsSetupFor as LeadframeParameters;
            SelectedMagazineParameters = CoreCondorSigma.LeadframeLoader.MagazineParametersMachineIsSetupFor as MagazineParameters;
            SelectedParametersForHandlingLeadframe = CoreCondorSigma.LeadframeLoader.LeadframeParametersForHandling as ParametersForHandlingLeadframes;
        }

        #region Methods for PropertyGridUserControl

        /// <summary>
        /// Removal is refused for the set the machine last used, with an exception shown in a
        /// message box; otherwise the loader removes it and the lists are reread.
        /// </summary>
        private void Remove(LeadframeParameters leadframeParameters)
        {
            Utils45.LogFunctionCall($@"'{leadframeParameters.Name}'");

            ILeadframeLoader leadframeLoader = CoreCondorSigma.LeadframeLoader;
            // Names are compared exactly. When NameOfLastLeadframeParameters is null or empty, no
            // named set can match and the removal goes ahead.
            if (leadframeParameters.Name == leadframeLoader.NameOfLastLeadframeParameters)
            {
                throw new CoreCondorSigmaException(@"You should not remove the leadframe parameters currently in use", ApplicationErrors.LeadframeParametersInUse) { ShowInMessageBox = true };
            }

            CoreCondorSigma.LeadframeLoader.RemoveLeadframeParameter(leadframeParameters);

            // The refresh runs before the selection check, so the check sees the selection the
            // loader now reports.
            RefreshLeadframeParameters();

            // Clears the selection only if it still refers to the removed instance, compared with
            // ==, so PropertyChanged is detached from it.
            if (SelectedLeadframe == leadframeParameters) SelectedLeadframe = null;
        }

        /// <summary>
        /// Works on a separate instance built from the original. Cancel drops it without calling
        /// the loader; OK hands both instances to the loader, rereads the lists, selects the edited
        /// one, and re-prepares the equipment when the original was the set in use.
        /// </summary>
        private void Edit(LeadframeParameters leadframeParameters)
        {
            IEnumerable<MagazineParameters> magazineParameteres = CoreCondorSigma.LeadframeLoader.GetMagazineParameters() as IEnumerable<MagazineParameters>;

            // The dialog changes only this new instance; the original stays as it was until the
            // loader is told about the edit.
            LeadframeParameters leadframeParametersEdited = new LeadframeParameters(leadframeParameters);

            var wnd = Utils.GetSimpleWindowOkCancel(leadframeParametersEdited.Description ?? string.Empty, new UserControlLeadframeParameters(leadframeParametersEdited, magazineParameteres, ShowValuesForAutomaticallyAdjustableLoader()), Window.GetWindow(this));
            wnd.ToolTip = leadframeParametersEdited.Description;
            bool? result = wnd.ShowDialog();
            // ShowDialog returns null or false for Cancel or close, and only true applies the
            // edit.
            if (result == true)
            {
                CoreCondorSigma.LeadframeLoader.EditLeadframeParameter(leadframeParameters, leadframeParametersEdited);

                RefreshLeadframeParameters();

                // Set after the refresh so the edited instance, not the loader's setup-for
                // instance, ends up selected and watched for property changes.
                SelectedLeadframe = leadframeParametersEdited;

                ILeadframeLoader leadframeLoader = CoreCondorSigma.LeadframeLoader;
                // Uses the original name, so renaming the set in use still counts as editing it:
                // the original "A" is compared with the recorded "A" and gives true.
                if (RecipeParametersShouldBeUpdated(leadframeParameters.Name, leadframeLoader.NameOfLastLeadframeParameters))
                {
                    OnChange_LeadframeParameters_MagazineParameters_Or_ParametersHandlingleadframe(recipeParametersChanged: true);
                }
            }
        }

        /// <summary>
        /// Returns true when the machine has no recorded leadframe (null or empty name) or when the
        /// names are equal, and false only when the names differ and the recorded one is non-empty.
        /// For example, ("A", "") gives true, ("A", "A") gives true, ("A", "B") gives false.
        /// </summary>
        private static bool RecipeParametersShouldBeUpdated(string leadframeParametersName, string nameOfLastLeadframeParameters)
        {
            if (string.IsNullOrEmpty(nameOfLastLeadframeParameters))
            {
                return true;
            }
            else if (leadframeParametersName == nameOfLastLeadframeParameters)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used for brand-new sets and copies. The dialog edits the passed instance directly;
        /// Cancel adds nothing, OK adds it to the loader and rereads the lists.
        /// </summary>
        private void EditAdd(LeadframeParameters leadframeParameters)
        {
            IEnumerable<MagazineParameters> magazineParameteres = CoreCondorSigma.LeadframeLoader.GetMagazineParameters() as IEnumerable<MagazineParameters>;
            // Only a null result stops here; it is null when the loader returns null or a
            // collection of another element type.
            if (magazineParameteres == null) throw new CoreCondorSigmaException("Please define at least one magazine before defining leadframes", ApplicationErrors.DefineMagazineBeforeDefiningLeadframe) { ShowInMessageBox = true };

            // The dialog gets the magazine list so the leadframe can be tied to a magazine.
            var wnd = Utils.GetSimpleWindowOkCancel(leadframeParameters.Description, new UserControlLeadframeParameters(leadframeParameters, magazineParameteres, ShowValuesForAutomaticallyAdjustableLoader()), Window.GetWindow(this));
            wnd.ToolTip = leadframeParameters.Description;
            bool? result = wnd.ShowDialog();
            if (result == true)
            {
                CoreCondorSigma.LeadframeLoader.AddLeadframeParameter(leadframeParameters);

                RefreshLeadframeParameters();
            }
        }

        /// <summary>
        /// The copy carries the original's values under a new name: "LF1" becomes "Copy of LF1",
        /// and copying that gives "Copy of Copy of LF1". The name is not checked against existing
        /// sets here.
        /// </summary>
        private void AddCopyEdit(LeadframeParameters leadframeParameters)
        {
            EditAdd(new LeadframeParameters(leadframeParameters) { Name = "Copy of " + leadframeParameters.Name });
        }

        /// <summary>
        /// A magazine is refused when its name equals the magazine associated with the loader's
        /// last leadframe set; otherwise the loader removes it and the lists are reread.
        /// </summary>
        private void Remove(MagazineParameters magazineParameters)
        {
            Utils45.LogFunctionCall($@"'{magazineParameters.Name}'");

            LeadframeParameters lastLeadframeParameters = CoreCondorSigma.LeadframeLoader.GetLastLeadframeParameters() as LeadframeParameters;
            // The last leadframe set is dereferenced without a null check, so the loader is
            // expected to return one.
            if (magazineParameters.Name == lastLeadframeParameters.NameAssociatedMagazineParameters)
            {
                throw new CoreCondorSigmaException(@"You should not remove the magazine parameters currently in use", ApplicationErrors.MagazineParametersInUse) { ShowInMessageBox = true };
            }

            CoreCondorSigma.LeadframeLoader.RemoveMagazineParameter(magazineParameters);

            RefreshLeadframeParameters();

            if (SelectedMagazineParameters == magazineParameters) SelectedMagazineParameters = null;
        }

        /// <summary>
        /// Same copy-edit-apply flow as the leadframe Edit. A null magazine only shows a prompt and
        /// returns.
        /// </summary>
        private void Edit(MagazineParameters magazineParameters)
        {
            if (magazineParameters == null)
            {
                Utils.MessageBoxImpl.MessageBoxShow(@"Please select a magazine");
                return;
            }

            MagazineParameters magazineParametersEdited = new MagazineParameters(magazineParameters);

            var wnd = Utils.GetSimpleWindowOkCancel(magazineParametersEdited.Description ?? string.Empty, new UserControlMagazineParameters(magazineParametersEdited, ShowValuesForAutomaticallyAdjustableLoader()), Window.GetWindow(this));
            wnd.ToolTip = magazineParametersEdited.Description;
            bool? result = wnd.ShowDialog();
            if (result == true)
            {
                CoreCondorSigma.LeadframeLoader.EditMagazineParameter(magazineParameters, magazineParametersEdited);

                RefreshLeadframeParameters();

                SelectedMagazineParameters = magazineParametersEdited;

                LeadframeParameters leadframeParameters = CoreCondorSigma.LeadframeLoader.GetLastLeadframeParameters() as LeadframeParameters;
                // Re-prepares the equipment when the last leadframe has no associated magazine, or
                // when the edited magazine is the associated one. With "M1" associated, editing
                // "M1" re-prepares and editing "M2" does not.
                if (string.IsNullOrEmpty(leadframeParameters.NameAssociatedMagazineParameters) || magazineParameters.Name == leadframeParameters.NameAssociatedMagazineParameters)
                {
                    OnChange_LeadframeParameters_MagazineParameters_Or_ParametersHandlingleadframe(recipeParametersChanged: true);
                }
            }
        }

        /// <summary>
        /// Needs no precondition, unlike the leadframe EditAdd; the dialog edits the passed
        /// instance and OK adds it to the loader.
        /// </summary>
        private void EditAdd(MagazineParameters magazineParameters)
        {
            var wnd = Utils.GetSimpleWindowOkCancel(magazineParameters.Description, new UserControlMagazineParameters(magazineParameters, ShowValuesForAutomaticallyAdjustableLoader()), Window.GetWindow(this));
            wnd.ToolTip = magazineParameters.Description;
            bool? result = wnd.ShowDialog();
            if (result == true)
            {
                CoreCondorSigma.LeadframeLoader.AddMagazineParameter(magazineParameters);

                RefreshLeadframeParameters();
            }
        }

        /// <summary>
        /// The name gets the same "Copy of " prefix as copied leadframe sets, for example "Copy of
        /// MZ" for "MZ".
        /// </summary>
        private void AddCopyEdit(MagazineParameters magazineParameters)
        {
            EditAdd(new MagazineParameters(magazineParameters) { Name = "Copy of " + magazineParameters.Name });
        }

        #endregion //Methods for PropertyGridUserControl

        #endregion //Private Methods

        #region Event Handlers

        /// <summary>
        /// Takes the machine's raw position on a pool thread and copies its x, y and z into the
        /// core's AbsPositionRobotLoadUnload.
        /// </summary>
        private async void btnUpdateUnloadPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "GetPosition", nameof(btnUpdateUnloadPosition_Click));

                    Position position = CoreCondorSigma.GetPositionRaw();
                    PositionWithEnabledAxes absPositionRobotLoadUnload = CoreCondorSigma.AbsPositionRobotLoadUnload;
                    // Only x, y and z are taken from the raw position; nothing else on
                    // absPositionRobotLoadUnload is set here.
                    absPositionRobotLoadUnload.x = position.x;
                    absPositionRobotLoadUnload.y = position.y;
                    absPositionRobotLoadUnload.z = position.z;
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnGotoUnloadPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Each cancellable action replaces the shared token source. btnCancel_Click cancels
            // whichever source is current. The finally block disposes the action's own source and
            // clears the property only while it still holds it.
            var cancellationTokenSource = CancellationTokenSourceAnyAction = new CancellationTokenSource();

            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Goto load/unload position (wafer/leadframe loader)", nameof(btnGotoUnloadPosition_Click));

                    // The token is this action's own source, so the Cancel button reaches this
                    // move through PerformAction only while the source is still the current one.
                    CoreCondorSigma.PerformAction(() =>
                    {
                        CoreCondorSigma.GotoPositionMaxSpeed(CoreCondorSigma.AbsPositionRobotLoadUnload);
                    }, cancellationTokenSource.Token);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                if (CancellationTokenSourceAnyAction == cancellationTokenSource)
                    CancellationTokenSourceAnyAction = null;
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Stores the core's configuration on a pool thread; failures are passed to
        /// Utils.HandleException.
        /// </summary>
        private async void btnSaveTesterParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(functionBackgroundTask: nameof(btnSaveTesterParameters_Click));

                    CoreCondorSigma.StoreConfiguration();
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Not cancellable: CancellationToken.None is passed to both the task and LoadSubstrate, so
        /// btnCancel_Click does not stop it.
        /// </summary>
        private async void btnLoadLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // LongRunning asks the default scheduler for a dedicated thread instead of a pool
                // thread, since loading can block for a long time.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Load a leadframe", nameof(btnLoadLeadframe_Click));
                    // SelectedSlot is read here, on the background thread, when the lambda runs.
                    CoreCondorSigma.WrapAroundJoyStick(() => CoreCondorSigma.LeadframeLoader.LoadSubstrate(SelectedSlot, false, CancellationToken.None));
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Like the load handler: long-running, not cancellable, and wrapped in WrapAroundJoyStick.
        /// </summary>
        private async void btnUnloadLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Unload a leadframe", nameof(btnUnloadLeadframe_Click));

                    CoreCondorSigma.WrapAroundJoyStick(() => CoreCondorSigma.LeadframeLoader.UnloadSubstrate(CancellationToken.None));
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Follows the same ownership pattern for the shared token source as
        /// btnGotoUnloadPosition_Click.
        /// </summary>
        private async void btnTestMoveUntilLeadframeDetected_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            var cancellationTokenSource = CancellationTokenSourceAnyAction = new CancellationTokenSource();
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Detect position of right edge of leadframe", nameof(btnTestMoveUntilLeadframeDetected_Click));

                    // The action's own token is passed, so Cancel during detection reaches the
                    // algorithm.
                    CoreCondorSigma.WrapAroundJoyStick(() => CoreCondorSigma.LeadframeLoadingAlgorithm.DetectPositionOfRightEdgeOfLeadframe(cancellationTokenSource.Token));
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // If a newer action replaced the property meanwhile, it is left in place for that
                // action; this one only disposes its own source.
                if (CancellationTokenSourceAnyAction == cancellationTokenSource)
                    CancellationTokenSourceAnyAction = null;
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Moves the leadframe so the element at SelectedIndex reaches the X target stored in
        /// settings; the move can be cancelled through its own token source.
        /// </summary>
        private async void btnMoveIndexToTargetPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            var cancellationTokenSource = CancellationTokenSourceAnyAction = new CancellationTokenSource();
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Move leadframe", nameof(btnMoveIndexToTargetPosition_Click));


                    // Both XPositionCurrentlySelectedIndex and SelectedIndex are read on the
                    // background thread when this runs.
                    CoreCondorSigma.WrapAroundJoyStick(() => servicesForAutomation.LeadframeLoadingAlgorithm.MoveIndexToTargetPosition(XPositionCurrentlySelectedIndex, SelectedIndex, cancellationTokenSource.Token));
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                if (CancellationTokenSourceAnyAction == cancellationTokenSource)
                    CancellationTokenSourceAnyAction = null;
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Cancels only the most recently started cancellable action. Actions started with
        /// CancellationToken.None, such as the load, unload, magazine and clamp handlers, are not
        /// affected, and with no action running this does nothing.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            CancellationTokenSourceAnyAction?.Cancel();
        }

        /// <summary>
        /// Asks the algorithm to move the mask over the element at SelectedIndex. The displayed
        /// PositionMaskOverSelectedIndex is computed separately and is not passed here.
        /// </summary>
        private async void btnMoveMaskOverIndex_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            var cancellationTokenSource = CancellationTokenSourceAnyAction = new CancellationTokenSource();
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(functionBackgroundTask: nameof(btnMoveMaskOverIndex_Click));

                    CoreCondorSigma.WrapAroundJoyStick(() => CoreCondorSigma.LeadframeLoadingAlgorithm.MoveMaskOverElementWithIndex(SelectedIndex, cancellationTokenSource.Token));
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                if (CancellationTokenSourceAnyAction == cancellationTokenSource)
                    CancellationTokenSourceAnyAction = null;
                cancellationTokenSource.Dispose();
            }
        }

        #region Event Handlers for PropertyGridUserControl

        /// <summary>
        /// Removes the magazine from the clicked context-menu row; the in-use check and the refresh
        /// happen in Remove.
        /// </summary>
        private void miRemoveMagazineParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Anything other than a MagazineParameters in CommandParameter becomes null and
                // leads to the prompt below.
                var magazineParameters = (sender as MenuItem).CommandParameter as MagazineParameters;

                if (magazineParameters == null)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(@"Please select a magazine");
                    return;
                }

                Remove(magazineParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Passes the current selection without a null check; any exception from Remove goes to
        /// Utils.HandleException.
        /// </summary>
        private void btnRemoveMagazineParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Remove(SelectedMagazineParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Starts a new magazine named "New" with description "New" and shows it in the add dialog;
        /// nothing is stored unless the dialog returns OK.
        /// </summary>
        private void miAddMagazineParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                MagazineParameters magazineParameters = new MagazineParameters() { Name = "New", Description = "New" };
                EditAdd(magazineParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Copies the magazine from the clicked row; a missing parameter shows a prompt instead.
        /// </summary>
        private void miCopyMagazineParameters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var magazineParameters = (sender as MenuItem).CommandParameter as MagazineParameters;

                if (magazineParameters == null)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(@"Please select a magazine");
                    return;
                }

                AddCopyEdit(magazineParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Copies the selected magazine through AddCopyEdit, with no null check before the copy.
        /// </summary>
        private void btnCopyMagazineParameters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddCopyEdit(SelectedMagazineParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Edit itself shows the prompt when CommandParameter is not a magazine.
        /// </summary>
        private void miEditMagazineParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var magazineParameters = (sender as MenuItem).CommandParameter as MagazineParameters;
                Edit(magazineParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens the edit dialog only when the double-clicked list has a MagazineParameters
        /// selected; otherwise nothing happens.
        /// </summary>
        private void lvMagazines_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                if (sender is ListView listView)
                {
                    if (listView.SelectedItem is MagazineParameters magazineParameters)
                    {
                        Edit(magazineParameters);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnEditMagazineParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Edit(SelectedMagazineParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Edits the shared handling parameters on a separate instance. OK stores it through the
        /// loader, rereads the lists, selects it and recomputes the expected right edge without
        /// re-preparing the equipment.
        /// </summary>
        private void btnEditParametersForHandlingLeadframes_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Creates default handling parameters when none exist. This new instance stays
                // selected even when the dialog is then cancelled.
                if (SelectedParametersForHandlingLeadframe == null) SelectedParametersForHandlingLeadframe = new ParametersForHandlingLeadframes();
                ParametersForHandlingLeadframes parametersForHandlingLeadframesEdited = new ParametersForHandlingLeadframes(SelectedParametersForHandlingLeadframe);
                var wnd = Utils.GetSimpleWindowOkCancel("Parameters for handling leadframes", parametersForHandlingLeadframesEdited.UserControl, Window.GetWindow(this));
                bool? result = wnd.ShowDialog();
                if (result == true)
                {
                    // Passes only the edited instance; the loader replaces its handling parameters
                    // with it.
                    CoreCondorSigma.LeadframeLoader.EditParametersForHandlingLeadframes(parametersForHandlingLeadframesEdited);

                    RefreshLeadframeParameters();

                    SelectedParametersForHandlingLeadframe = parametersForHandlingLeadframesEdited;

                    // False skips PrepareEquipmentForLeadframe; only
                    // ExpectedPositionRightEdgeLeadframe is recomputed from the new handling
                    // values.
                    OnChange_LeadframeParameters_MagazineParameters_Or_ParametersHandlingleadframe(recipeParametersChanged: false);
                }
            }
            catch (NoLeadframeTypeSelectedException ex)
            {
                Utils.HandleExpectedException(ex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Context-menu removal for one leadframe set; a missing CommandParameter shows a prompt
        /// instead.
        /// </summary>
        private void miRemoveLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var leadframeParameters = (sender as MenuItem).CommandParameter as LeadframeParameters;

                if (leadframeParameters == null)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(@"Please select a leadframe");
                    return;
                }

                Remove(leadframeParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Removes the selected set; the in-use check in Remove throws for the set the machine last
        /// used.
        /// </summary>
        private void btnRemoveLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Remove(SelectedLeadframe);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Starts a set named "New" and opens the add dialog; EditAdd refuses it when the loader
        /// has no magazine list.
        /// </summary>
        private void miAddLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                LeadframeParameters leadframeParameters = new LeadframeParameters() { Name = "New", Description = "New" };
                EditAdd(leadframeParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Edits the set in the clicked row through the copy-and-apply flow in Edit.
        /// </summary>
        private void miEditLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var leadframeParameters = (sender as MenuItem).CommandParameter as LeadframeParameters;

                if (leadframeParameters == null)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(@"Please select a leadframe");
                    return;
                }

                Edit(leadframeParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Edits only when the double-clicked list's selected item is a LeadframeParameters;
        /// otherwise nothing happens.
        /// </summary>
        private void lvLeadframes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                if (sender is ListView listView)
                {
                    if (listView.SelectedItem is LeadframeParameters leadframeParameters)
                    {
                        Edit(leadframeParameters);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Edits the current selection; exceptions from Edit go to Utils.HandleException.
        /// </summary>
        private void btnEditLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Edit(SelectedLeadframe);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Copies the set in the clicked row into the add dialog, with the "Copy of " name prefix.
        /// </summary>
        private void miCopyLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var leadframeParameters = (sender as MenuItem).CommandParameter as LeadframeParameters;

                if (leadframeParameters == null)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(@"Please select a leadframe");
                    return;
                }

                AddCopyEdit(leadframeParameters);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Copies the selected set into the add dialog.
        /// </summary>
        private void btnCopyLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                AddCopyEdit(SelectedLeadframe);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Closes the workholder grippers on a pool thread; not cancellable.
        /// </summary>
        private async void btnClampGrippers_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, functionBackgroundTask: nameof(btnClampGrippers_Click));
                    CoreCondorSigma.WorkholderForLeadframes.ClampGrippers(clamp: true);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void btnUnclampGrippers_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, functionBackgroundTask: nameof(btnUnclampGrippers_Click));
                    CoreCondorSigma.WorkholderForLeadframes.ClampGrippers(clamp: false);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Clamps the mask on a pool thread; not cancellable.
        /// </summary>
        private async void btnClampMask_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, functionBackgroundTask: nameof(btnClampMask_Click));
                    CoreCondorSigma.WorkholderForLeadframes.ClampMask(clamp: true);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Releases the mask on a pool thread unless the vacuum is on.
        /// </summary>
        private async void btnUnclampMask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, functionBackgroundTask: nameof(btnUnclampMask_Click));
                    IWorkholderForLeadframes workholderForLeadframes = CoreCondorSigma.WorkholderForLeadframes;
                    // While the vacuum is on, the handler returns without unclamping the mask and
                    // without telling the user.
                    if (workholderForLeadframes.IsVacuumOn) return;
                    workholderForLeadframes.ClampMask(clamp: false);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Switches the vacuum clamp on for the leadframe on a pool thread.
        /// </summary>
        private async void btnClampLeadframeWithVacuum_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, functionBackgroundTask: nameof(btnClampLeadframeWithVacuum_Click));
                    CoreCondorSigma.WorkholderForLeadframes.ClampLeadframeWithVacuum(clamp: true);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Switches the vacuum clamp off with no precondition, which is also what lets
        /// btnUnclampMask_Click release the mask afterwards.
        /// </summary>
        private async void btnUnclampLeadframeWithVacuum_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, functionBackgroundTask: nameof(btnUnclampLeadframeWithVacuum_Click));
                    CoreCondorSigma.WorkholderForLeadframes.ClampLeadframeWithVacuum(clamp: false);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Same token for the task and for PerformAction; since it is CancellationToken.None, the
        /// action runs to completion or failure.
        /// </summary>
        private async void btnUnloadMagazine_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var ct = CancellationToken.None;
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(functionBackgroundTask: "btnUnloadMagazine_Click");
                    CoreCondorSigma.PerformAction(() => CoreCondorSigma.LeadframeLoader.UnloadCarrier(ct), ct);
                }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Loads the carrier through PerformAction on a dedicated long-running thread; not
        /// cancellable.
        /// </summary>
        private async void btnLoadMagazine_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var ct = CancellationToken.None;
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(functionBackgroundTask: "btnLoadMagazine_Click");
                    CoreCondorSigma.PerformAction(() => CoreCondorSigma.LeadframeLoader.LoadCarrier(ct), ct);
                }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Runs the loader's magazine change on a dedicated long-running thread; not cancellable.
        /// </summary>
        private async void btnEjectMagazine_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The loader is taken on the UI thread before the task starts, so the background
                // code uses this instance even if the core's loader changes later.
                var loader = CoreCondorSigma.LeadframeLoader;
                var ct = CancellationToken.None;
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Eject (change) magazine", nameof(btnEjectMagazine_Click));
                    loader.ChangeMagazine(ct);
                }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Prepares the machine for the selected set, then refreshes the two names from what the
        /// loader now reports as set up. With no selection, reading Name throws and nothing is
        /// prepared.
        /// </summary>
        private void btnAdjustMachineToSelectedLeadframe_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Runs synchronously on the UI thread, so the control waits until
                // PrepareEquipmentForLeadframe returns.
                OnChange_Leadframe(SelectedLeadframe.Name);
                // Read after preparation so the names show the setup the loader actually reports,
                // which may differ from the selection if preparation failed.
                SelectedLeadframeType = CoreCondorSigma?.LeadframeLoader?.LeadframeParametersMachineIsSetupFor?.Name;
                SelectedCarrierType = CoreCondorSigma?.LeadframeLoader?.MagazineParametersMachineIsSetupFor?.Name;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Copies the chosen files into the loader's file store under their own names; they take
        /// effect only after a restart.
        /// </summary>
        private void BtnImportAllLeadframeParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                IStoreFiles leadframeLoaderStoreFiles = CoreCondorSigma?.LeadframeLoader as IStoreFiles; // store and load using backup named
                // Loaders without IStoreFiles are refused with a message box before any dialog
                // opens.
                if (leadframeLoaderStoreFiles == null)
                {
                    throw new CoreCondorSigmaException("This leadframe loader does not support storing or loading files", ApplicationErrors.LeadframeLoaderDoesNotSupportStoringFiles) { ShowInMessageBox = true };
                }

                OpenFileDialog dlg = new OpenFileDialog { Multiselect = true };
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    // Extensions are taken from the loader's own config file names, so only files
                    // of those kinds are accepted.
                    IList<string> allowedExtensions = GetAllowedExtensions();
                    if (dlg.FileNames != null)
                    {
                        foreach (var filename in dlg.FileNames)
                        {
                            // List Contains compares exactly, including letter case: a file ending
                            // in ".CONFIG" is rejected when the loader's names end in ".config". A
                            // rejected file is reported and the loop goes on to the next one.
                            if (!allowedExtensions.Contains(Path.GetExtension(filename)))
                            {
                                Utils.ReportError(new CoreCondorSigmaException($"The file '{filename}' will not be imported (file extension not accepted)", ApplicationErrors.LeadframeLoaderCannotImportFileWithWrongExtension) { ShowInMessageBox = true });
                                continue;
                            }

                            var configFile = File.ReadAllBytes(filename);
                            var backupFilename = Path.GetFileName(filename); // 0L_LeadframeParameters.config
                            // Only the bare file name is kept, so a file with the same name in the
                            // store is overwritten.
                            leadframeLoaderStoreFiles.WriteAllBytes(backupFilename, configFile);
                        }

                        // Shown whenever the dialog returns OK, even when every file was rejected.
                        Utils.MessageBoxImpl.MessageBoxShow("The import has effect after restarting the application");
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Copies each of the loader's stored config files into a folder the user picks, under the
        /// same name, overwriting files already there.
        /// </summary>
        private void BtnExportAllLeadframeParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                IStoreFiles leadframeLoaderStoreFiles = CoreCondorSigma?.LeadframeLoader as IStoreFiles; // store and load using backup named
                if (leadframeLoaderStoreFiles == null)
                {
                    throw new CoreCondorSigmaException("This leadframe loader does not support storing or loading files", ApplicationErrors.LeadframeLoaderDoesNotSupportStoringFiles) { ShowInMessageBox = true };
                }

                using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The file list comes from the loader, so the export covers every config
                        // file it names, not the list views.
                        var backupFilenames = CoreCondorSigma.LeadframeLoader.GetConfigFilesLeadFrameLoader();
                        foreach (string backupFilename in backupFilenames) // 0L_LeadframeParameters.config, ...
                        {
                            // Each file has its own try, so one unreadable or unwritable file is
                            // reported and the rest still export.
                            try
                            {
                                var configFile = leadframeLoaderStoreFiles.ReadAllBytes(backupFilename); // get the file content
                                // File.WriteAllBytes creates the file or replaces an existing one.
                                File.WriteAllBytes(Path.Combine(dlg.SelectedPath, backupFilename), configFile);
                                Utils.ReportProgress($@"Exported '{backupFilename}' to '{dlg.SelectedPath}'");
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Exports only the rows selected in the leadframe list, each under its own backup file
        /// name.
        /// </summary>
        private void BtnExportSelectedLeadframes_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                ExportBackupableListViewItem(lvLeadframes);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Loads each chosen file into one reused LeadframeParameters instance and adds a new
        /// instance built from it to the loader. Files are handled in the dialog's order, and a
        /// failure stops the loop while earlier files stay added.
        /// </summary>
        private void BtnImportLeadframeOneByOne_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                LeadframeParameters leadframeParameters = new LeadframeParameters();
                IBackupWithFileNames backupableLeadframeParameters = leadframeParameters;
                if (backupableLeadframeParameters == null)
                {
                    throw new ProgramErrorException($@"Leadframe parameters are not backupable");
                }
                // The filter and the check below both use this extension, taken from the
                // parameters type itself.
                string extension = backupableLeadframeParameters.DefaultExtension;
                OpenFileDialog dlg = new OpenFileDialog { Filter = $@"Leadframe parameters (*{extension})|*{extension}|All files (*.*)|*.*", Multiselect = true };
                bool? result = dlg.ShowDialog();
                if ((result == true) && (dlg.FileNames != null))
                {
                    foreach (var filename in dlg.FileNames)
                    {
                        // Compared without regard to case; any other extension is only traced and
                        // the file is skipped, with no message box.
                        if (string.Compare(Path.GetExtension(filename), extension, ignoreCase: true) != 0)
                        {
                            Trace.WriteLine($@"The file '{filename}' will not be imported (file extension should be '{extension}')");
                            continue;
                        }

                        var bytes = File.ReadAllBytes(filename);
                        backupableLeadframeParameters.SetConfiguration(bytes);
                        // A new instance built from the reused one is added, so the reused
                        // instance itself is not handed to the loader and can take the next file's
                        // configuration.
                        CoreCondorSigma.LeadframeLoader.AddLeadframeParameter((ILeadframeParameters)new LeadframeParameters(leadframeParameters));

                        // Rereads the lists after each file, so the view is up to date even if a
                        // later file fails.
                        RefreshLeadframeParameters();
                        Utils.ReportProgress($@"Imported '{filename}'");
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Exports only the rows selected in the magazine list.
        /// </summary>
        private void BtnExportSelectedMagazines_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                ExportBackupableListViewItem(lvMagazines);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Same one-by-one import as for leadframe sets, for magazines: case-insensitive extension
        /// check, one reused instance, and a new instance added to the loader per file.
        /// </summary>
        private void BtnImportMagazinesOneByOne_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                MagazineParameters magazineParameters = new MagazineParameters();
                IBackupWithFileNames backupableMagazineParameters = magazineParameters;
                if (backupableMagazineParameters == null)
                {
                    throw new ProgramErrorException("Magazine parameters are not backupable");
                }
                string extension = backupableMagazineParameters.DefaultExtension;
                OpenFileDialog dlg = new OpenFileDialog { Filter = $@"Magazine parameters (*{extension})|*{extension}|All files (*.*)|*.*", Multiselect = true };
                bool? result = dlg.ShowDialog();
                if ((result == true) && (dlg.FileNames != null))
                {
                    foreach (var filename in dlg.FileNames)
                    {
                        if (string.Compare(Path.GetExtension(filename), extension, ignoreCase: true) != 0)
                        {
                            Trace.WriteLine($@"The file '{filename}' will not be imported (file extension should be '{extension}')");
                            continue;
                        }

                        var bytes = File.ReadAllBytes(filename);
                        backupableMagazineParameters.SetConfiguration(bytes);
                        CoreCondorSigma.LeadframeLoader.AddMagazineParameter((IMagazineParameters)new MagazineParameters(magazineParameters));

                        RefreshLeadframeParameters();
                        Utils.ReportProgress($@"Imported '{filename}'");
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion //Event Handlers for PropertyGridUserControl

        #region Private Methods of Event Handlaers

        /// <summary>
        /// Builds one entry per loader config file, keeping duplicates;
        /// "0L_LeadframeParameters.config" contributes ".config". An empty file list gives an empty
        /// list, and then every import file is rejected.
        /// </summary>
        private IList<string> GetAllowedExtensions()
        {
            List<string> allowedExtensions = new List<string>();
            var backupFilenames = CoreCondorSigma.LeadframeLoader.GetConfigFilesLeadFrameLoader();
            foreach (string backupFilename in backupFilenames)
            {
                allowedExtensions.Add(Path.GetExtension(backupFilename));
            }

            return allowedExtensions;
        }

        /// <summary>
        /// Exports the backup of the selected items of a list (not complete list). 
        /// The user can choose the directory.
        /// The name of the file depends on what the items Backup... properties return.
        /// </summary>
        /// <param name="listView"></param>
        private void ExportBackupableListViewItem(ListView listView)
        {
            // Only the selected rows are exported, never the whole list; with no selection, the
            // folder dialog still opens but nothing is written.
            var selectedItems = listView.SelectedItems;
            if (selectedItems != null)
            {
                using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if ((dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) && (selectedItems != null))
                    {
                        foreach (var obj in selectedItems)
                        {
                            // Items that do not implement IBackupWithFileNames are skipped without
                            // notice.
                            if (obj is IBackupWithFileNames backupable)
                            {
                                var bytes = backupable.GetConfiguration();
                                var filename = backupable.BackupFileName;
                                // Two selected items with the same BackupFileName write the same
                                // path, and the later one wins.
                                File.WriteAllBytes(Path.Combine(dlg.SelectedPath, filename), bytes);
                                Utils.ReportProgress($@"Exported '{filename}' to '{dlg.SelectedPath}'");
                            }
                        }
                    }
                }
            }
        }

        #endregion //Private Methods of Event Handlaers

        #endregion //Event Handlers
    }
}
