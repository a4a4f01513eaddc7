/*
 * Provides a modal WPF editor for one SetFiducialEntry. The operator picks an available
 * recognition API, then teaches base and rotational fiducials by moving the stage to a camera,
 * editing or running the image-processing program, and storing each fiducial's offset from the
 * entry's start position. The constructor binds the window to the entry and wires the handlers.
 * Loaded then resolves startPosition and creates the cancellation source that later moves and
 * camera actions use, so those handlers rely on Loaded having run. Tab, combo and button handlers
 * repeat one sequence: a Prepare method binds the current fiducial and sets the baseFiducial flag,
 * MoveToStagePosition drives the stage inside an automation wrapper, and
 * PrepareFiducialCameraControl attaches the live camera view. Closing validates the entry unless
 * cancelled, returns the stage to Tool if a camera move happened, and then cancels and disposes
 * the token source.
 */
using AutomationModel.Services;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for WindowEditFiducial.xaml
    /// </summary>
    public partial class WindowEditFiducial : Window, INotifyPropertyChanged, IMustBeNotifiedWhenFiducialParametersSaved, IContainsImagingProcessData
    {
        /// <summary>
        /// Recognition APIs offered in comboFiducialTypes; the constructor keeps only those whose
        /// CheckIfAvailable returned true.
        /// </summary>
        private List<IFiducialRecognitionApi> fiducialAPIs;
        /// <summary>
        /// API whose TypeName equals the entry's FiducialType. List.Find yields null when none
        /// matches, and then camera preloading, editing and running all do nothing.
        /// </summary>
        private IFiducialRecognitionApi currentFiducialAPI;
        /// <summary>
        /// Values must follow the tab order in the XAML, because they are compared with
        /// tabFiducial.SelectedIndex: settings at 0, base at 1, rotational at 2.
        /// </summary>
        private enum tabEnums { FiducialSettings, BaseFiducial, RotationalFiducial };
        /// <summary>
        /// Entry being edited. It is also the window's DataContext and is returned by
        /// GetSetFiducialEntry, so edits act on the caller's object directly.
        /// </summary>
        private SetFiducialEntry _SetFiducialEntry;
        /// <summary>
        /// Absolute stage position that every fiducial offset is measured from. It is resolved in
        /// Loaded, and movement or teach handlers skip their work while it is null.
        /// </summary>
        private Position startPosition; //the start position
        /// <summary>
        /// Raw stage position captured on the first move to a non-Tool camera position, and cleared
        /// again when MoveToStagePosition is asked for Tool.
        /// </summary>
        private Position baseFiducialCameraPosition; //When a CameraPreset is secon we need to temporarily store the zero position
        private ITester _tester;
        /// <summary>
        /// Set by the Cancel button and cleared by OK; while true, Closing skips the parameter
        /// check so the window can be left with invalid settings.
        /// </summary>
        private bool cancelPressed;
        /// <summary>
        /// Becomes true when Closing finds invalid parameters and blocks the close. It stays true
        /// until OK or Cancel resets it, so closing by other means keeps being refused without a
        /// new check.
        /// </summary>
        private bool cancelClose;
        /// <summary>
        /// Set once a move has taken the stage to a different stage position; Closing then moves
        /// the stage back to Tool.
        /// </summary>
        private bool stagePositionChanged;
        /// <summary>
        /// Fly height passed to GotoPositionWithFlyHeight for moves that use the safe Z height.
        /// </summary>
        private double _safeZHeight;
        /// <summary>
        /// When the window closes set the isCancelled so we won't try to change the settings on a closed window
        /// </summary>
        private CancellationTokenSource cancellationTokenSourceCloseWindow;
        /// <summary>
        /// Fiducial that ImageProcessingProgram writes into. The edit handlers reset it to null
        /// first, so a program assigned afterwards never lands in a previously edited fiducial.
        /// </summary>
        private Fiducial _currentFiducial;
        /// <summary>
        /// Backing store for ImageProcessingProgram. The setter also forwards each new value to
        /// _currentFiducial.
        /// </summary>
        private byte[] _imageProcessingProgram;
        /// <summary>
        /// the current tester
        /// </summary>
        public ITester Tester { get { return _tester; } set { _tester = value; OnPropertyChanged(); } }

        /// <summary>
        /// True while the base tab's fiducial is the active one, false for the rotational one. It
        /// decides which view, fiducial and offset the shared helpers, export/import and
        /// FiducialParametersSaved use; PrepareBase/RotationalFiducial and the Preload methods set
        /// it.
        /// </summary>
        private bool baseFiducial = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowEditFiducial"/> class.
        /// </summary>
        protected WindowEditFiducial()
        {
            // The public constructor chains here, so the XAML controls exist before any of its
            // code touches them.
            InitializeComponent();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowEditFiducial"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="fiducialEntry">The fiducial entry.</param>
        /// <param name="tester">The tester.</param>
        /// <param name="safeZHeight">Height of the safe z.</param>
        public WindowEditFiducial(Window owner, SetFiducialEntry fiducialEntry, ITester tester, double safeZHeight ) 
            : this()
        {
            // Owner makes this window centre and stay above the calling window.
            Owner = owner;
            textUnitLength.Text = UnitLengthPreset.Unit;
            this._SetFiducialEntry = fiducialEntry;
            this.Tester = tester;
            // Filters the tester's recognition APIs down to the ones reporting themselves
            // available; with none available the type combo is empty and currentFiducialAPI stays
            // null.
            fiducialAPIs = new List<IFiducialRecognitionApi>();
            foreach (IFiducialRecognitionApi f in tester.FiducialRecognitionApis)
            {
                if (f.CheckIfAvailable())
                    fiducialAPIs.Add(f);
            }


            comboFiducialTypes.ItemsSource = fiducialAPIs;

            _safeZHeight = safeZHeight;
            // Binding the whole window to the entry lets the XAML fields edit the entry's
            // properties in place; Cancel therefore does not undo bound edits.
            DataContext = fiducialEntry; 
            // Shows the programmed start position and the stored rotational-correction offset
            // read-only, but only when a rotational correction already exists.
            if (fiducialEntry.PositionForRotationalCorrection != null)
            {
                LoadPosition(borderStartPosition, fiducialEntry.ProgrammedFiducialStartPosition);
                LoadPosition(borderRotationalPositionOffset, fiducialEntry.PositionForRotationalCorrection);
            }

            // Start-up work runs in Loaded rather than in the constructor, so the window and its
            // controls are live before positions are calculated and event subscriptions made.
            Loaded += delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "Loaded windowTeachFiducial");
                try
                {
                    // Created here and shared by every move, autofocus and find action started
                    // from this window, so Closing can cancel them all at once.
                    cancellationTokenSourceCloseWindow = new CancellationTokenSource();
                    // For a relative move the programmed start is turned into an absolute position
                    // through CalculateMovementPosition; otherwise it is used unchanged. All
                    // offset arithmetic later subtracts from this value.
                    if (fiducialEntry.IsRelativeMove)
                    {
                        Debug.WriteLine(string.Format("{0}, Get tool position", CLASS_NAME));
                        startPosition = fiducialEntry.CalculateMovementPosition(fiducialEntry.ProgrammedFiducialStartPosition, fiducialEntry.IsRelativeMove, false);
                    }
                    else
                    {
                        startPosition = fiducialEntry.ProgrammedFiducialStartPosition;
                    }


                    CheckFiducialParameters(); // must recheck, since fiducialCameraPosition also needs the startPosition for proper checking
                    // A new entry with no base fiducials gets the first recognition type selected,
                    // so a type exists before the base tab creates its first fiducial.
                    if (_SetFiducialEntry.BaseFiducials == null || _SetFiducialEntry.BaseFiducials.Count == 0)
                    {
                        comboFiducialTypes.SelectedIndex = 0;
                    }
                    if (fiducialAPIs != null)
                    {
                        // Binds the base and rotational panels to the API chosen for the entry, or
                        // to null when the entry's type is not among the available APIs.
                        currentFiducialAPI = fiducialAPIs.Find(f => f.TypeName == fiducialEntry.FiducialType);

                        stackBaseFiducial.DataContext = currentFiducialAPI;
                        stackRotationalFiducial.DataContext = currentFiducialAPI;
                    }
                    // Listens for FiducialCameraPosition changes; Unloaded removes the handler
                    // again so the entry does not keep this window alive.
                    fiducialEntry.PropertyChanged += _SetFiducialEntry_PropertyChanged;
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };

            Unloaded += delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "Unloaded");
                try
                {
                    fiducialEntry.PropertyChanged -= _SetFiducialEntry_PropertyChanged;
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }

            };

            // Use for the tabcontrol to select the fiducial focus position and move to the save position
            // When selecting different position use CameraPreset / StagePosition and not relative positions
            tabFiducial.SelectionChanged += async delegate (object s, SelectionChangedEventArgs e)
            {
                try
                {
                    // Wrapper title becomes "WindowEditFiducial.MoveToFiducialPosition" and
                    // identifies this move in the automation wrapper.
                    string wrapperTitle = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_FIDUCIAL_POSITION);
                    // SelectionChanged is a routed event that bubbles up from the combo boxes
                    // inside the tabs. Comparing OriginalSource with tabFiducial keeps a combo
                    // change from being handled as a tab switch.
                    if (tabFiducial.IsLoaded && (e.OriginalSource == tabFiducial))
                    {
                        Utils45.OperatorLogSend(this, "tabFiducial.SelectionChanged");

                        // On the settings tab both camera views are detached, so no live camera
                        // control stays attached while no fiducial tab is shown.
                        if (tabFiducial.SelectedIndex == (int)tabEnums.FiducialSettings)
                        {
                            borderCameraView.Child = null;
                            borderCameraViewRotational.Child = null;
                        }
                        else if (tabFiducial.SelectedIndex == (int)tabEnums.BaseFiducial)
                        {
                            // Order matters: the parameters are checked and a first base fiducial
                            // is created if needed, then PrepareBaseFiducial sets baseFiducial to
                            // true before MoveToStagePosition reads that flag to pick the camera
                            // offset.
                            CheckFiducialParameters();
                            PrepareFirstBaseFiducial();
                            PrepareBaseFiducial();
                            // The move runs inside the joystick-disabled automation wrapper with
                            // the window's token. The camera control is attached only after the
                            // await, once the stage has reached the fiducial.
                            await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperTitle, cancellationTokenSourceCloseWindow.Token, (new Action(() => this.MoveToStagePosition(fiducialEntry.FiducialCameraPosition))));

                            PrepareFiducialCameraControl();

                        }
                        else if (tabFiducial.SelectedIndex == (int)tabEnums.RotationalFiducial)
                        {
                            // Same sequence as the base tab, except that PrepareRotationalFiducial
                            // sets baseFiducial to false, so the rotational fiducial's offset is
                            // used for the move.
                            CheckFiducialParameters();
                            PrepareFirstRotationalFiducial();
                            PrepareRotationalFiducial();
                            await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperTitle, cancellationTokenSourceCloseWindow.Token, (new Action(() => this.MoveToStagePosition(fiducialEntry.FiducialCameraPosition))));

                            PrepareFiducialCameraControl();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };

            ButtonOK.Click += delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "ButtonOK.Click");
                try
                {
                    // Clearing both flags makes Closing run the parameter check. If the check
                    // fails, the close is cancelled even though DialogResult was set.
                    cancelPressed = false;
                    cancelClose = false;
                    DialogResult = true;
                    Close();
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };

            ButtonCancel.Click += delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "ButtonCancel.Click");
                try
                {
                    // Marks the close as a cancel so Closing skips the parameter check.
                    // DialogResult is left unset, so ShowDialog returns false.
                    cancelPressed = true;
                    cancelClose = false;
                    Close();
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };

            buttonGotoCameraBaseFiducial.Click += async delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "buttonGotoCameraBaseFiducial.Click");
                try
                {
                    // Target is the start minus the camera offset of the current base fiducial.
                    // For example, start x 100 and offset x 30 give x 70. Nothing moves if either
                    // position is null.
                    Position spo = startPosition;
                    Position pos = _SetFiducialEntry.CalculateBaseCameraPositionWithOffset();
                    if (spo != null && pos != null)
                    {
                        string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_FIDUCIAL_POSITION);

                        // Moves without the safe Z height; MoveToFiducialPosition then uses a
                        // max-speed move with the P axis disabled, so rotation stays where it is.
                        await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => this.MoveToFiducialPosition(new Position()
                        {
                            x = spo.x - pos.x,
                            y = spo.y - pos.y,
                            z = spo.z - pos.z,
                            p = spo.p - pos.p
                        }, false))));
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };

            buttonGotoCameraRotationalFiducial.Click += async delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "buttonGotoCameraRotationalFiducial.Click");
                try
                {
                    Position spo = startPosition;
                    // Same as the base button but with the rotational fiducial's camera offset,
                    // start minus offset per axis.
                    Position pos = _SetFiducialEntry.CalculateRotationalCameraPositionWithOffset();
                    if (spo != null && pos != null)
                    {
                        string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_FIDUCIAL_POSITION);

                        await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToFiducialPosition(new Position()
                        {
                            x = spo.x - pos.x,
                            y = spo.y - pos.y,
                            z = spo.z - pos.z,
                            p = spo.p - pos.p
                        }, false))));
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };

            buttonGoToBase.Click += async delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "buttonGoToBase.Click");
                try
                {
                    Position spo = startPosition;
                    if (spo != null)
                    {
                        string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_FIDUCIAL_POSITION);

                        // Returns to a copy of the absolute start position, using the safe Z fly
                        // height.
                        await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToFiducialPosition(new Position(spo), true))));
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };

            buttonGoToReference.Click += async delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "buttonGoToReference.Click");
                try
                {
                    Position spo = startPosition;
                    Position pos = _SetFiducialEntry.PositionForRotationalCorrection;
                    if (spo != null && pos != null)
                    {
                        string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_FIDUCIAL_POSITION);

                        // Target is start plus the stored rotational-correction offset, reached
                        // with the safe Z height. The offset saved by buttonLoadRotReference
                        // round-trips: start x 100 plus offset x 20 gives x 120 again.
                        await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToFiducialPosition(new Position()
                        {
                            x = spo.x + pos.x,
                            y = spo.y + pos.y,
                            z = spo.z + pos.z,
                            p = spo.p + pos.p
                        }, true))));

                    }

                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }

            };

            buttonLoadRotReference.Click += async delegate (object s, RoutedEventArgs e)
            {
                Utils45.OperatorLogSend(this, "buttonLoadRotReference.Click");
                try
                {
                    Position cpo = null;
                    Position spo = startPosition;
                    if (spo != null)
                    {
                        string message = string.Format("{0}, Get position", CLASS_NAME);
                        // Reads the current stage position inside the automation wrapper; cpo
                        // stays null if the action does not set it, and then nothing is stored.
                        await AutomationServices.WrapAroundRunningAutomationOnly(_tester, message, cancellationTokenSourceCloseWindow.Token, (new Action(() => cpo = _tester.GetPosition(true))));

                        if (cpo != null)
                        {
                            // Stores the current position relative to the start, per axis: current
                            // x 120 minus start x 100 gives an offset x of 20. The read-only
                            // display is then refreshed.
                            _SetFiducialEntry.PositionForRotationalCorrection = new Position()
                            {
                                x = cpo.x - spo.x,
                                y = cpo.y - spo.y,
                                z = cpo.z - spo.z,
                                p = cpo.p - spo.p
                            };
                            LoadPosition(borderRotationalPositionOffset, _SetFiducialEntry.PositionForRotationalCorrection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };

            this.Closing += async delegate (object s, System.ComponentModel.CancelEventArgs e)
            {
                Utils45.OperatorLogSend(this, "WindowEditFiducial.Closing");
                try
                {

                    // The check is skipped after Cancel and while an earlier failed check is still
                    // blocking. A failure shows its reason and keeps the window open.
                    if (!cancelPressed && !cancelClose && !_SetFiducialEntry.FiducialParameterIsCorrect(out string reason))
                    {
                        Utils.MessageBoxImpl.MessageBoxFail(this, reason);
                        cancelClose = true;
                    }
                    // An async void handler returns to WPF at its first await, so e.Cancel must be
                    // set here, before the move below, or it would be read too late.
                    e.Cancel = cancelClose;
                    // After a camera move changed the stage position, an accepted close drives the
                    // stage back to Tool.
                    if (!cancelClose && stagePositionChanged)
                    {
                        string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);
                        await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => { MoveToStagePosition(StagePosition.Tool); })));
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
                finally
                {
                    try
                    {
                        // Runs after the move back has finished. The token source is cancelled and
                        // disposed only when the window really closes; a blocked close keeps it
                        // for further use.
                        if (!cancelClose)
                        {
                            cancellationTokenSourceCloseWindow.Cancel(); // just before closing we cancel the running camera action (for instance DoFocusUnconditionally when the camera goes up)
                            cancellationTokenSourceCloseWindow.Dispose();
                        }
                    }
                    catch (ObjectDisposedException ode)
                    {
                        Trace.WriteLine("unable to use the cancellationTokenSourceCloseWindow, object already disposed." + ode);
                    }
                }
            };
        }

        /// <summary>
        /// Raised by OnPropertyChanged; in this file only the Tester setter raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Program exchanged with the image-processing editor through IContainsImagingProcessData.
        /// Setting it also overwrites TheFiducialParameters of _currentFiducial when one is set.
        /// </summary>
        public byte[] ImageProcessingProgram
        {
            get { return _imageProcessingProgram; }
            set { 
                _imageProcessingProgram = value;
                if (_currentFiducial != null)
                {
                    _currentFiducial.TheFiducialParameters = value;
                }
            }
        }
        /// <summary>
        /// Always null; this window supplies no direction value to the imaging interface.
        /// </summary>
        public bool? BlueDirection { get { return null; } }
        /// <summary>
        /// Plain stored values required by IContainsImagingProcessData; nothing in this file reads
        /// or writes them.
        /// </summary>
        public double PixelDist { get; set; }
        public double TeachedAngle { get; set; }
        public bool IgnoreRotation { get; set; }

        /// <summary>
        /// Building blocks for the "class.action" titles passed to the automation wrappers, e.g.
        /// "WindowEditFiducial.MoveToStagePosition".
        /// </summary>
        const string CLASS_NAME = "WindowEditFiducial";
        const string MOVE_TO_FIDUCIAL_POSITION = "MoveToFiducialPosition";
        const string MOVE_TO_STAGE_POSITION = "MoveToStagePosition";
        const string PERFORM_AUTO_FOCUS = "PerformAutoFocus";
        const string FIND_HALCON_FIDUCIAL = "FindHalconFiducial";
        const string FIDUCIAL_PARAMETERS_SAVED = "FiducialParametersSaved";

        #region private members

        /// <summary>
        /// Gets the tool position corrisponding to the camera preset stored in the _SetFiducialEntry.FiducialCameraPosition
        /// </summary>
        /// <param name="tester">The tester.</param>
        /// <returns></returns>
        static private Position GetToolPosition(ITester tester)
        {
            // Returns null when no position can be read, when the sensor offset is null, or when
            // computing it throws.
            Position lowerPosition = tester.GetPosition(true);
            if (lowerPosition != null)
            {
                // At the tool position the raw reading already is the tool position.
                if (tester.IsAtToolPosition)
                    return lowerPosition;
                else
                {
                    // Note: offset with allreadytouching not used here intentionally, since this relative
                    // position of camera to tool is used for all tools.
                    try
                    {
                        // At a camera position the tool-to-camera offset for the current stage
                        // position is subtracted from x, y and z, while p is kept. For example, x
                        // 50 with an offset x of 12 gives x 38.
                        BasePELVILIAVector posDiff = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, lowerPosition, true);
                        if (posDiff != null)
                            return new Position()
                            {
                                x = lowerPosition.x - posDiff.x,
                                y = lowerPosition.y - posDiff.y,
                                z = lowerPosition.z - posDiff.z,
                                p = lowerPosition.p
                            };
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Prepares the first base fiducial.
        /// </summary>
        private void PrepareFirstBaseFiducial()
        {
            // Guarantees at least one base fiducial, numbered 1, before the base tab binds to
            // CurrentBaseFiducial.
            if (_SetFiducialEntry.BaseFiducials == null || _SetFiducialEntry.BaseFiducials.Count == 0)
            {
                CreateBaseFiducial(1);
            }
        }

        /// <summary>
        /// Creates the base fiducial.
        /// </summary>
        /// <param name="counter">The counter.</param>
        private void CreateBaseFiducial(int counter)
        {
            // The counter becomes the fiducial's number; callers pass the list count plus one, so
            // 2 existing fiducials give number 3.
            Fiducial newFiducial = new Fiducial("BaseFiducial", counter);
            if (_SetFiducialEntry.BaseFiducials == null)
            {
                // Creates the collection on first use so AddBaseFiducial always has a list to add
                // to.
                _SetFiducialEntry.BaseFiducials = new AsyncObservableCollection<Fiducial>();
            }
            // Adds and selects through comboBaseFiducials.Invoke; the selected index is set to the
            // last position, which is where the new fiducial went.
            this.comboBaseFiducials.Invoke(() =>
            {
                _SetFiducialEntry.AddBaseFiducial(newFiducial);
                _SetFiducialEntry.SelectedBaseFiducial = _SetFiducialEntry.BaseFiducials.Count - 1;
            });
            Utils.ReportProgress(string.Format("Base fiducial named {0} has been inserted and selected.", newFiducial.FiducialName));
        }

        /// <summary>
        /// Prepares the first rotational fiducial.
        /// </summary>
        private void PrepareFirstRotationalFiducial()
        {
            if (_SetFiducialEntry.RotationalFiducials == null || _SetFiducialEntry.RotationalFiducials.Count == 0)
            {
                CreateRotationalFiducial(1);
            }
        }
        /// <summary>
        /// Creates the rotational fiducial.
        /// </summary>
        /// <param name="counter">The counter.</param>
        private void CreateRotationalFiducial(int counter)
        {
            // Works like CreateBaseFiducial, but adds directly to RotationalFiducials and selects
            // the last index without an Invoke.
            Fiducial newFiducial = new Fiducial("RotationalFiducial", counter);
            if (_SetFiducialEntry.RotationalFiducials == null)
            {
                _SetFiducialEntry.RotationalFiducials = new AsyncObservableCollection<Fiducial>();
            }
            _SetFiducialEntry.RotationalFiducials.Add(newFiducial);
            _SetFiducialEntry.SelectedRotationalFiducial = _SetFiducialEntry.RotationalFiducials.Count - 1;
            Utils.ReportProgress(string.Format("Rotational fiducial named {0} has been inserted and selected.", newFiducial.FiducialName));
        }


        /// <summary>
        /// Prepares the fiducial camera control.
        /// </summary>
        private void PrepareFiducialCameraControl()
        {
            // No camera control is attached while the fiducial camera position is Tool; otherwise
            // the baseFiducial flag set by the last Prepare call picks the view that receives it.
            if (_SetFiducialEntry.FiducialCameraPosition != StagePosition.Tool)
            {
                if (baseFiducial)
                    PreloadBaseFiducial(_tester);
                else
                    PreloadRotationalFiducial(_tester);
            }

        }

        /// <summary>
        /// Prepares the base fiducial.
        /// </summary>
        private void PrepareBaseFiducial()
        {
            // Camera for the entry's fiducial camera position; it may be null, and it is handed to
            // ApplyCameraParameters as it is.
            ICameraApi cam = _tester.CameraFromStagePosition(_SetFiducialEntry.FiducialCameraPosition);
            // Detaches the rotational camera view so only one live camera control is attached at a
            // time.
            borderCameraViewRotational.Child = null;
            Fiducial baseFiducial = _SetFiducialEntry.CurrentBaseFiducial;
            if (baseFiducial != null)
            {
                gridBaseHalconFiducialPosition.DataContext = baseFiducial;
                textBaseFiducialName.DataContext = baseFiducial;
                textBaseFiduciaOrder.DataContext = baseFiducial;
                gridBaseHalconFiducialPosition.DataContext = baseFiducial;
                // Loads the fiducial's stored exposure, image and recognition parameters into the
                // camera before its image and offset are shown.
                _tester.ApplyCameraParameters(cam, baseFiducial.ExposureParameters, baseFiducial.FiducialImage, baseFiducial.TheFiducialParameters);
                LoadBaseFiducialImage();
                LoadPosition(borderCameraBaseOffsetPosition, baseFiducial.RelativePositionOffset);
            }
            // The local named baseFiducial hides the field, so the field is reached through this.
            // It is set even when no fiducial is selected, so later moves still use base offsets.
            this.baseFiducial = true;
        }

        /// <summary>
        /// Prepares the rotational fiducial.
        /// </summary>
        private void PrepareRotationalFiducial()
        {
            ICameraApi cam = _tester.CameraFromStagePosition(_SetFiducialEntry.FiducialCameraPosition);
            borderCameraView.Child = null;
            Fiducial rotationalFiducial = _SetFiducialEntry.CurrentRotationalFiducial;
            if (rotationalFiducial != null)
            {
                gridRotaHalconFiducialPosition.DataContext = rotationalFiducial;
                textRotationalFiducialName.DataContext = rotationalFiducial;
                textRotationalFiducialOrder.DataContext = rotationalFiducial;
                gridRotaHalconFiducialPosition.DataContext = rotationalFiducial;
                _tester.ApplyCameraParameters(cam, rotationalFiducial.ExposureParameters, rotationalFiducial.FiducialImage, rotationalFiducial.TheFiducialParameters);
                LoadRotationalFiducialImage();
                LoadPosition(borderCameraRotationalOffsetPosition, rotationalFiducial.RelativePositionOffset);
            }
            this.baseFiducial = false;
        }

        private void _SetFiducialEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new camera position invalidates the stored tool-to-camera offset, so it is reset
            // and the parameters are checked again.
            if (e.PropertyName == "FiducialCameraPosition")
            {
                Trace.WriteLine("fiducial camera has changed");
                _SetFiducialEntry.ProgrammedToolToCameraOffset = null; // reset the cam-to-tool offset
                CheckFiducialParameters();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Tester setter raises
        /// "Tester".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private void CheckFiducialParameters()
        {
            Utils45.OperatorLogSend(this, "CheckFiducialParameters");
            try
            {
                // Exceptions from the entry's check are handled here, so a failing check never
                // aborts the tab switch, load or save that called it.
                _SetFiducialEntry.CheckFiducialParameters();
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        /// <summary>
        /// Moves to fiducial position
        /// </summary>
        /// <param name="pos">Design position at which robot is moved to</param>
        /// <param name="useSafezheight">if set to <c>true</c> use the safe z height.</param>
        /// 
        private void MoveToFiducialPosition(Position pos, bool useSafezheight)
        {
            // The safe variant flies over at _safeZHeight. The other variant moves X, Y and Z at
            // maximum speed and leaves P untouched.
            if (useSafezheight)
            {
                _tester.GotoPositionWithFlyHeight(pos, _safeZHeight, true);
            }
            else
            {
                // Note: if tooltype not suitable for designx, designy and designdiameter, then disable this capability in xaml: (but for these window it does not matter, since thay use "Current" camera... For tool types other than tool... and it matters...
                _tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(pos) { MoveX = true, MoveY = true, MoveZ = true, MoveP = false });
            }
        }

        /// <summary>
        /// Moves to the given stage position and then to the camera position of the current fiducial.
        /// </summary>
        /// <param name="stagePosition">The stage position.</param>
        private void MoveToStagePosition(StagePosition stagePosition)
        {
            // A move to Tool is delegated to the entry with the explicit stage position, the
            // cached camera position is forgotten, and no fiducial move follows.
            if (stagePosition == StagePosition.Tool)
            {
                _SetFiducialEntry.MoveToStagePosition(stagePosition);
                baseFiducialCameraPosition = null;
                return;
            }
            // The entry's parameterless MoveToStagePosition is used to reach the camera. The flag
            // it sets makes Closing return the stage to Tool.
            if (_tester.CurrentStagePosition != stagePosition)
            {
                _SetFiducialEntry.MoveToStagePosition();
                stagePositionChanged = true;
            }
            // Captured only once per visit to a camera position, since later calls find it already
            // set.
            if (baseFiducialCameraPosition == null)
            {
                baseFiducialCameraPosition = _tester.GetPositionRaw(true);
            }
            // The target is start minus the current fiducial's camera offset, per axis. The
            // baseFiducial flag picks base or rotational, and the move is skipped when either
            // value is null.
            if (baseFiducial)
            {
                Position spo = startPosition;
                Position pos = _SetFiducialEntry.CalculateBaseCameraPositionWithOffset();
                if (spo != null && pos != null)
                {
                    MoveToFiducialPosition(new Position()
                    {
                        x = spo.x - pos.x,
                        y = spo.y - pos.y,
                        z = spo.z - pos.z,
                        p = spo.p - pos.p
                    }, false);
                }
            }
            else
            {
                Position spo = startPosition;
                Position pos = _SetFiducialEntry.CalculateRotationalCameraPositionWithOffset();
                if (spo != null && pos != null)
                {
                    MoveToFiducialPosition(new Position()
                    {
                        x = spo.x - pos.x,
                        y = spo.y - pos.y,
                        z = spo.z - pos.z,
                        p = spo.p - pos.p
                    }, false);
                }
            }
        }

        private void PreloadBaseFiducial(ITester tester)
        {
            Utils45.OperatorLogSend(this, "PreloadBaseFiducial");

            // Sets the flag before PreloadCameraWindow, which reads it to decide which border gets
            // the control.
            baseFiducial = true;
            PreloadCameraWindow(tester);
        }

        private void PreloadRotationalFiducial(ITester tester)
        {
            Utils45.OperatorLogSend(this, "PreloadRotationalFiducial");
            baseFiducial = false;
            PreloadCameraWindow(tester);
        }

        /// <summary>
        /// Without a recognition API nothing is attached. A NoCameraAssignedException is reported
        /// as expected and leaves the view as it was.
        /// </summary>
        private void PreloadCameraWindow(ITester tester)
        {
            Utils45.OperatorLogSend(this, "PreloadCameraWindow");
            if (currentFiducialAPI != null)
            {
                try
                {
                    // The same flag value is passed for both display arguments, and this window is
                    // passed as the imaging-data holder for the control.
                    UIElement elem = tester.GetUserControlCameraAndFiducialRecognitionParameters((IUserRightsEvaluator)null, this, currentFiducialAPI.ShowFiducialInCameraWindow, currentFiducialAPI.ShowFiducialInCameraWindow, false);
                    if (baseFiducial)
                        borderCameraView.Child = elem;
                    else
                        borderCameraViewRotational.Child = elem;
                }
                catch (NoCameraAssignedException ex)
                {
                    ex.HandleExpectedException(false);
                }

            }
        }

        /// <summary>
        /// Loads the image.
        /// </summary>
        /// <param name="currentFiducial">The current fiducial.</param>
        /// <param name="wpfImage">The WPF image.</param>
        private void LoadImage(Fiducial currentFiducial, Image wpfImage)
        {
            // Leaves the Image untouched when there is no fiducial or no stored image bytes; the
            // callers clear the source first.
            if (currentFiducial != null && currentFiducial.FiducialImage != null)
            {
                Utils45.OperatorLogSend(this, "LoadImage");
                // The stored bytes are decoded and then saved again into a memory stream in their
                // own raw format, giving WPF an encoded stream to read.
                var image = currentFiducial.FiducialImage.ImageFromByteArray();
                if (image != null)
                {
                    MemoryStream ms = new MemoryStream();
                    image.Save(ms, image.RawFormat);
                    // Rewinds to 0 because Save leaves the position at the end; BitmapImage would
                    // otherwise read nothing.
                    ms.Seek(0, SeekOrigin.Begin);
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    // The stream is not closed here; with the default cache option a BitmapImage
                    // may still read from its StreamSource after EndInit.
                    bitmap.StreamSource = ms;
                    bitmap.EndInit();
                    wpfImage.Source = bitmap;
                }
            }
        }

        /// <summary>
        /// Loads the base fiducial image.
        /// </summary>
        private void LoadBaseFiducialImage()
        {
            Utils45.OperatorLogSend(this, "LoadBaseFiducialImage");
            // Clearing first ensures a fiducial without an image shows an empty picture instead of
            // the previous fiducial's.
            baseFiducialImage.Source = null;
            LoadImage(_SetFiducialEntry.CurrentBaseFiducial, baseFiducialImage);
        }

        /// <summary>
        /// Loads the rotational fiducial image.
        /// </summary>
        private void LoadRotationalFiducialImage()
        {
            Utils45.OperatorLogSend(this, "LoadRotationalFiducialImage");
            rotationalFiducialImage.Source = null;
            LoadImage(_SetFiducialEntry.CurrentRotationalFiducial, rotationalFiducialImage);
        }

        /// <summary>
        /// Loads the position.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="position">The position.</param>
        private void LoadPosition(Border element, Position position)
        {
            Utils45.OperatorLogSend(this, "LoadPosition");
            // Each call replaces the border's child with a new read-only vector control bound to
            // the given position; a null position gives an empty binding.
            element.Child = new UserControlBaseXYZPVectorUserUnits()
            {
                IsReadOnly = true,
                DataContext = position,
            };
        }

        /// <summary>
        /// Performs the auto focus.
        /// </summary>
        /// <param name="camera">CameraAPI</param>
        private void PerformAutoFocus(ICameraApi camera)
        {
            _tester.FindFocusUnconditionally(camera, cancellationTokenSourceCloseWindow.Token); // since this window has a cancelbutton (ok and cancel) it needs the cancellationtoken
        }

        #endregion

        private void buttonZero_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonZero_Click");
            try
            {
                // Resets the tester's relative position readings; no stage move is made.
                _tester.ResetRelativePositions();
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonExport_Click");
            try
            {
                // Create SaveFileDialog
                SaveFileDialog dlg = new SaveFileDialog
                {
                    DefaultExt = ".xml",
                    FileName = "Fiducial",
                    Filter = "Fiducial export xml files (.xml)|*.xml",
                };
                // Exports only after the operator confirmed a file name; the baseFiducial flag
                // picks the base or rotational current fiducial, and nothing is written when none
                // is selected.
                if (dlg.ShowDialog() == true)
                {
                    string filename = dlg.FileName;
                    Fiducial curFiducial = null;
                    if (baseFiducial)
                    {
                        curFiducial = _SetFiducialEntry.CurrentBaseFiducial;
                    }
                    else
                    {
                        curFiducial = _SetFiducialEntry.CurrentRotationalFiducial;
                    }

                    if (curFiducial != null)
                    {
                        curFiducial.ExportFiducial(filename);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private async void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonImport_Click");
            try
            {
                // Import needs a camera at the fiducial camera position, since the refreshed tab
                // moves to it and attaches its view.
                if (_tester.CameraFromStagePosition(_SetFiducialEntry.FiducialCameraPosition) != null)
                {
                    string filename = Utils.GetFilePathDialog("Fiducial export xml files (.xml)|*.xml", "*.xml", true);
                    if (filename != null)
                    {
                        Fiducial newFiducial;
                        if (baseFiducial)
                        {
                            // The imported fiducial is numbered after the selected index plus one
                            // and replaces the selected fiducial in place. When no fiducial is
                            // selected it is not stored, but the tab is still refreshed.
                            newFiducial = new Fiducial(Fiducial.BaseFiducialName, _SetFiducialEntry.SelectedBaseFiducial + 1);
                            newFiducial.ImportFiducial(filename);
                            if (_SetFiducialEntry.CurrentBaseFiducial != null)
                            {
                                _SetFiducialEntry.BaseFiducials[_SetFiducialEntry.SelectedBaseFiducial] = newFiducial;
                            }
                            PrepareBaseFiducial();
                            string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                            // After replacing the fiducial, the stage is moved to its camera
                            // position and the camera control is attached again, as on a tab
                            // switch.
                            await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));

                            PrepareFiducialCameraControl();
                        }
                        else
                        {
                            newFiducial = new Fiducial(Fiducial.RotationalFiducialName, _SetFiducialEntry.SelectedRotationalFiducial + 1);
                            newFiducial.ImportFiducial(filename);
                            if (_SetFiducialEntry.CurrentRotationalFiducial != null)
                            {
                                _SetFiducialEntry.RotationalFiducials[_SetFiducialEntry.SelectedRotationalFiducial] = newFiducial;
                            }
                            PrepareRotationalFiducial();
                            string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                            await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));

                            PrepareFiducialCameraControl();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private async void btnInsertBaseFiducial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnInsertBaseFiducial_Click");
            try
            {
                // New fiducials are numbered count plus one and selected, then bound and driven
                // to.
                CreateBaseFiducial(_SetFiducialEntry.BaseFiducials.Count + 1);
                PrepareBaseFiducial();
                string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));

                PrepareFiducialCameraControl();
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private async void btnInsertRotationalFiducial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnInsertRotationalFiducial_Click");
            try
            {
                // Numbered and selected like a new base fiducial, then bound and moved to on the
                // rotational side.
                CreateRotationalFiducial(_SetFiducialEntry.RotationalFiducials.Count + 1);
                PrepareRotationalFiducial();
                string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));

                PrepareFiducialCameraControl();
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private async void btnDeleteBaseFiducial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnDeleteBaseFiducial_Click");
            try
            {

                // Deletes only after a Yes answer to a confirmation whose default button is No.
                if (_SetFiducialEntry.CurrentBaseFiducial != null && Utils.MessageBoxImpl.MessageBoxShow(this, string.Format("The base fiducial named {0} will be deleted. Are you sure?", _SetFiducialEntry.CurrentBaseFiducial.FiducialName), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false) == MessageBoxResult.Yes)
                {
                    _SetFiducialEntry.RemoveBaseFiducial(_SetFiducialEntry.SelectedBaseFiducial);
                    // Keeps the selection inside the shrunk list: deleting index 2 of 3 selects
                    // index 1. At index 0 the selection stays 0, showing the next fiducial or
                    // nothing when the list is empty.
                    if (_SetFiducialEntry.SelectedBaseFiducial > 0)
                    {
                        _SetFiducialEntry.SelectedBaseFiducial--;
                    }
                    PrepareBaseFiducial();
                    string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                    await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));

                    PrepareFiducialCameraControl();
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private async void btnDeleteRotationalFiducial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnDeleteRotationalFiducial_Click");
            try
            {
                if (_SetFiducialEntry.CurrentRotationalFiducial != null && Utils.MessageBoxImpl.MessageBoxShow(this, string.Format("The rotational fiducial named {0} will be deleted. Are you sure?", _SetFiducialEntry.CurrentRotationalFiducial.FiducialName), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false) == MessageBoxResult.Yes)
                {
                    // Removes directly from RotationalFiducials, while base deletion goes through
                    // RemoveBaseFiducial; selection is adjusted the same way.
                    _SetFiducialEntry.RotationalFiducials.RemoveAt(_SetFiducialEntry.SelectedRotationalFiducial);
                    if (_SetFiducialEntry.SelectedRotationalFiducial > 0)
                    {
                        _SetFiducialEntry.SelectedRotationalFiducial--;
                    }
                    PrepareRotationalFiducial();
                    string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                    await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));

                    PrepareFiducialCameraControl();
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private void comboFiducialTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the combo is loaded, so setting ItemsSource or SelectedIndex during
            // start-up does not clear fiducials.
            if (comboFiducialTypes.IsLoaded)
            {
                Utils45.OperatorLogSend(this, "comboFiducialTypes_SelectionChanged");
                try
                {
                    // A type change drops all taught base and rotational fiducials, since they
                    // were made for the previous recognition type, and rebinds both panels to the
                    // new API.
                    currentFiducialAPI = fiducialAPIs.Find(f => f.TypeName == _SetFiducialEntry.FiducialType);
                    _SetFiducialEntry.BaseFiducials.Clear();
                    _SetFiducialEntry.RotationalFiducials.Clear();
                    stackBaseFiducial.DataContext = currentFiducialAPI;
                    stackRotationalFiducial.DataContext = currentFiducialAPI;
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }
        }

        private async void comboBaseFiducials_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shares the IsLoaded guard and then runs the usual sequence: bind the newly selected
            // fiducial, move to it, attach the camera.
            if (comboBaseFiducials.IsLoaded)
            {
                Utils45.OperatorLogSend(this, "comboBaseFiducials_SelectionChanged");
                try
                {
                    PrepareBaseFiducial();
                    string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                    await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));

                    PrepareFiducialCameraControl();
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }
        }

        private async void comboRatationalFiducials_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboRatationalFiducials.IsLoaded)
            {
                Utils45.OperatorLogSend(this, "comboRatationalFiducials_SelectionChanged");
                try
                {
                    PrepareRotationalFiducial();
                    string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                    await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));

                    PrepareFiducialCameraControl();
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            }
        }

        private async void buttonEditBaseFiducial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonEditBaseFiducial_Click");
            try
            {
                // Cleared before anything else so that, if this handler stops early, a later
                // ImageProcessingProgram assignment cannot write into an older fiducial.
                _currentFiducial = null;
                ICameraApi cam = _tester.CameraFromStagePosition(_SetFiducialEntry.FiducialCameraPosition);
                RunSettings runsettings = _SetFiducialEntry.GetActiveRunSettings();
                // Editing requires both a recognition API and a camera at the fiducial camera
                // position; otherwise the click does nothing.
                if (currentFiducialAPI != null && cam != null)
                {

                    Fiducial baseFiducial = _SetFiducialEntry.CurrentBaseFiducial;
                    string halconPath = null;
                    if (baseFiducial != null)
                    {
                        // From here on the ImageProcessingProgram setter writes into this base
                        // fiducial.
                        _currentFiducial = baseFiducial;
                        // Optional autofocus first, so the picture taken next is in focus; the
                        // window's token lets Closing stop it.
                        if (_SetFiducialEntry.UseCameraAutoFocusForBase)
                        {
                            string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, PERFORM_AUTO_FOCUS);

                            await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => PerformAutoFocus(cam)))); 
                        }
                        // Takes the picture that the editor works on; the editor only opens when
                        // the entry reports success, and halconPath receives the picture's path.
                        if (_SetFiducialEntry.MakeHalconPicture(_SetFiducialEntry.FiducialCameraPosition, out halconPath))
                        {

                            // Seeds the program with the fiducial's current parameters; the setter
                            // writes the same bytes back into the fiducial.
                            ImageProcessingProgram = baseFiducial.TheFiducialParameters;
                            
                            // The run settings' path and the new picture's path are passed to the
                            // API's editor control; a null control ends the edit without changes.
                            UIElement imageProcessingEditorCtrl = currentFiducialAPI.GetImageProcessEditorControl(this, baseFiducial.FiducialResult, runsettings.HalconPath, halconPath);
                            if (imageProcessingEditorCtrl != null)
                            {
                                // The editor dialog is modal at 1360 by 860, so saving the program
                                // and reading the exposure happen only after the operator closes
                                // it.
                                Utils.GetSimpleWindowCloseBasedOnGrid(AutomationModel.Resources.Image_processing_editor_base, 1360, 860, imageProcessingEditorCtrl, this).ShowDialog();
                                currentFiducialAPI.SaveImageProcessProgramInControl(imageProcessingEditorCtrl, this);
                                // Stores the camera's exposure as it is after editing, so later
                                // runs use the same settings.
                                baseFiducial.ExposureParameters = cam.GetExposureParameters();
                            }

                        
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private async void buttonEditRotationalFiducial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonEditRotationalFiducial_Click");
            try
            {
                // Same flow as the base edit, for the current rotational fiducial and its
                // autofocus setting.
                _currentFiducial = null;
                ICameraApi cam = _tester.CameraFromStagePosition(_SetFiducialEntry.FiducialCameraPosition);
                if (currentFiducialAPI != null && cam != null) 
                {
                    if (currentFiducialAPI != null && cam != null)
                    {
                        Fiducial rotationalFiducial = _SetFiducialEntry.CurrentRotationalFiducial;
                        string halconPath = null;
                        if (rotationalFiducial != null)
                        {
                            _currentFiducial = rotationalFiducial;
                            RunSettings runsettings = _SetFiducialEntry.GetActiveRunSettings();
                            if (_SetFiducialEntry.UseCameraAutoFocusForRotation)
                            {
                                string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, PERFORM_AUTO_FOCUS);

                                await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => PerformAutoFocus(cam))));
                            }
                            if (_SetFiducialEntry.MakeHalconPicture(_SetFiducialEntry.FiducialCameraPosition, out halconPath))
                            {

                                ImageProcessingProgram = rotationalFiducial.TheFiducialParameters;
                                
                                UIElement imageProcessingEditorCtrl = currentFiducialAPI.GetImageProcessEditorControl(this, rotationalFiducial.FiducialResult, runsettings.HalconPath, halconPath);
                                if (imageProcessingEditorCtrl != null)
                                {
                                    Utils.GetSimpleWindowCloseBasedOnGrid(AutomationModel.Resources.Image_processing_editor_rotational, 1360, 860, imageProcessingEditorCtrl, this).ShowDialog();
                                    currentFiducialAPI.SaveImageProcessProgramInControl(imageProcessingEditorCtrl, this);
                                    rotationalFiducial.ExposureParameters = cam.GetExposureParameters();
                                }

                            
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private async void buttonRunBaseFiducial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonRunBaseFiducial_Click");
            try
            {
                // Running also requires a recognition API and a camera; the camera's current
                // exposure is stored into the fiducial before the search.
                ICameraApi cam = _tester.CameraFromStagePosition(_SetFiducialEntry.FiducialCameraPosition);
                if (currentFiducialAPI != null && cam != null)
                {

                    Fiducial baseFiducial = _SetFiducialEntry.CurrentBaseFiducial;
                    if (baseFiducial != null)
                    {
                        baseFiducial.ExposureParameters = cam.GetExposureParameters();


                        Position cpo = null;
                        bool fiducialfound = false;
                        string message = string.Format("{0}.{1}", CLASS_NAME, FIND_HALCON_FIDUCIAL);
                        // Search and position read share one automation action, so the position
                        // read matches the moment the fiducial was found.
                        await AutomationServices.WrapAroundRunningAutomationOnly(_tester, message, cancellationTokenSourceCloseWindow.Token, (new Action(() =>
                        {
                            double x, y, diff;
                            fiducialfound = _SetFiducialEntry.FindHalconFiducial(_tester, baseFiducial, _SetFiducialEntry.FiducialCameraPosition, _SetFiducialEntry.UseCameraAutoFocusForBase,  cancellationTokenSourceCloseWindow.Token, out x, out y, out diff);
                            baseFiducial.OffsetX = x;
                            baseFiducial.OffsetY = y;
                            // The found x and y offsets are stored even when the search fails,
                            // before the result is checked.
                            cpo = _tester.GetPosition(true);
                        })));
                        Position spo = startPosition;
                        AutomationLogging.LogAutomation(string.Format("Fiducial found {0}, position {1}", fiducialfound, cpo));
                        // With a found fiducial the offset is start minus current plus the found
                        // offset, with p forced to 0, converted through CalculateCameraPosition
                        // with the tool-to-camera offset. Example: start x 100, current x 95,
                        // found x 0.4 give 5.4 before conversion.
                        if (fiducialfound && cpo != null)
                        {

                            BasePELVILIAVector tooltocamoffs = _SetFiducialEntry.ProgrammedToolToCameraOffset;
                            baseFiducial.RelativePositionOffset = _SetFiducialEntry.CalculateCameraPosition
                                    (new Position()
                                    {
                                    x = spo.x - cpo.x + baseFiducial.OffsetX.Value,
                                    y = spo.y - cpo.y + baseFiducial.OffsetY.Value,
                                    z = spo.z - cpo.z,
                                    p = 0.0
                                    }, tooltocamoffs);
                            LoadPosition(borderCameraBaseOffsetPosition, baseFiducial.RelativePositionOffset);
                            string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                            // After storing the new offset, the stage is moved to the camera
                            // position it describes, so the operator can check the result.
                            await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private async void buttonRunRotationalFiducial_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonRunRotationalFiducial_Click");
            try
            {
                ICameraApi cam = _tester.CameraFromStagePosition(_SetFiducialEntry.FiducialCameraPosition);
                if (currentFiducialAPI != null && cam != null)
                {

                    Fiducial rotationalFiducial = _SetFiducialEntry.CurrentRotationalFiducial;
                    if (rotationalFiducial != null)
                    {
                        // Mirrors the base run for the current rotational fiducial, using the
                        // rotational autofocus setting and the rotational offset display.
                        rotationalFiducial.ExposureParameters = cam.GetExposureParameters();


                        Position cpo = null;
                        bool fiducialfound = false;
                        string message = string.Format("{0}.{1}", CLASS_NAME, FIND_HALCON_FIDUCIAL);
                        await AutomationServices.WrapAroundRunningAutomationOnly(_tester, message, cancellationTokenSourceCloseWindow.Token, (new Action(() =>
                        {
                            double x, y, diff;
                            fiducialfound = _SetFiducialEntry.FindHalconFiducial(_tester, rotationalFiducial, _SetFiducialEntry.FiducialCameraPosition, _SetFiducialEntry.UseCameraAutoFocusForRotation, cancellationTokenSourceCloseWindow.Token, out x, out y, out diff);
                            rotationalFiducial.OffsetX = x;
                            rotationalFiducial.OffsetY = y;
                            cpo = _tester.GetPosition(true);
                        })));

                        AutomationLogging.LogAutomation(string.Format("Fiducial found {0}, position {1}", fiducialfound, cpo));

                        Position spo = startPosition;
                        if (fiducialfound && cpo != null)
                        {
                            BasePELVILIAVector tooltocamoffs = _SetFiducialEntry.ProgrammedToolToCameraOffset;
                            rotationalFiducial.RelativePositionOffset = _SetFiducialEntry.CalculateCameraPosition
                                (new Position()
                                {
                                    x = spo.x - cpo.x + rotationalFiducial.OffsetX.Value,
                                    y = spo.y - cpo.y + rotationalFiducial.OffsetY.Value,
                                    z = spo.z - cpo.z,
                                    p = 0.0
                                },
                                tooltocamoffs);
                            LoadPosition(borderCameraRotationalOffsetPosition, rotationalFiducial.RelativePositionOffset);
                            string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, MOVE_TO_STAGE_POSITION);

                            await AutomationServices.WrapAroundRunningAutomationWithJoysticksDisabled(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() => MoveToStagePosition(_SetFiducialEntry.FiducialCameraPosition))));
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private void tabFiducial_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the tab selection in range: an index of -1 becomes 0, and an index at or past
            // the tab count becomes the last tab.
            if (tabFiducial.IsLoaded)
            {
                Utils45.OperatorLogSend(this, "tabFiducial_SelectionChanged");
                int tabCount = tabFiducial.Items.Count;
                if (tabFiducial.SelectedIndex < 0)
                {
                    tabFiducial.SelectedIndex = 0;
                }
                if (tabFiducial.SelectedIndex >= tabCount)
                {
                    tabFiducial.SelectedIndex = tabCount - 1;
                }
            }
        }

        /// <summary>
        /// Returns the same entry object the window edits and binds to, including any changes made
        /// so far.
        /// </summary>
        public SetFiducialEntry GetSetFiducialEntry()
        {
            return _SetFiducialEntry;
        }

        public async void FiducialParametersSaved(byte[] exposureParameters, byte[] fiducialRecognitionParameters, byte[] bitmap, double xOffset, double yOffset)
        {
            Utils45.OperatorLogSend(this, "FiducialParametersSaved");
            // Saves only when exposure, recognition parameters and bitmap are all present;
            // otherwise the callback changes nothing.
            if (exposureParameters != null && fiducialRecognitionParameters != null && bitmap != null)
            {
                string wrapperMessage = string.Format("{0}.{1}", CLASS_NAME, FIDUCIAL_PARAMETERS_SAVED);

                // Runs inside the automation wrapper so the stage position is read in the same
                // action that stores the taught data.
                await AutomationServices.WrapAroundRunningAutomationOnly(_tester, wrapperMessage, cancellationTokenSourceCloseWindow.Token, (new Action(() =>
                {
                    try
                    {
                        Position cpo = _tester.GetPosition(true);
                        Position spo = startPosition;
                        if (baseFiducial)
                        {
                            // code for saving FiducialParameters in Fiducial
                            Fiducial currFiducial = _SetFiducialEntry.CurrentBaseFiducial;
                            // The baseFiducial flag picks the target; with no current fiducial the
                            // action returns without storing anything.
                            if (currFiducial == null)
                                return;
                            currFiducial.ExposureParameters = exposureParameters;
                            currFiducial.TheFiducialParameters = fiducialRecognitionParameters;
                            currFiducial.FiducialImage = bitmap;
                            currFiducial.OffsetX = xOffset;
                            currFiducial.OffsetY = yOffset;
                            var tooltocamoffs = _SetFiducialEntry.ProgrammedToolToCameraOffset;
                            // Same offset rule as a run: start minus current plus the saved x and
                            // y offsets, p set to 0, converted with the tool-to-camera offset.
                            currFiducial.RelativePositionOffset = _SetFiducialEntry.CalculateCameraPosition
                                (new Position()
                                {
                                    x = spo.x - cpo.x + xOffset,
                                    y = spo.y - cpo.y + yOffset,
                                    z = spo.z - cpo.z,
                                    p = 0.0
                                }, tooltocamoffs);
                            // Parameters are checked again after the fiducial changed, and the
                            // image and offset display are refreshed through QueueInvoke rather
                            // than directly from inside the automation action.
                            CheckFiducialParameters();
                            this.QueueInvoke(() =>
                            {
                                try
                                {
                                    LoadBaseFiducialImage();
                                    LoadPosition(borderCameraBaseOffsetPosition, currFiducial.RelativePositionOffset);
                                }
                                catch (Exception ex)
                                {
                                    ex.HandleException();
                                }
                            });

                        }
                        else
                        {
                            // Rotational counterpart of the save above: same fields, same offset
                            // rule, refreshing the rotational image and offset display.
                            Fiducial currFiducial = _SetFiducialEntry.CurrentRotationalFiducial;
                            if (currFiducial == null)
                                return;
                            currFiducial.ExposureParameters = exposureParameters;
                            currFiducial.TheFiducialParameters = fiducialRecognitionParameters;
                            currFiducial.FiducialImage = bitmap;
                            currFiducial.OffsetX = xOffset;
                            currFiducial.OffsetY = yOffset;
                            var tooltocamoffs = _SetFiducialEntry.ProgrammedToolToCameraOffset;
                            currFiducial.RelativePositionOffset = _SetFiducialEntry.CalculateCameraPosition
                                (new Position()
                                {
                                    x = spo.x - cpo.x + xOffset,
                                    y = spo.y - cpo.y + yOffset,
                                    z = spo.z - cpo.z,
                                    p = 0.0
                                }, tooltocamoffs);
                            CheckFiducialParameters();
                            this.QueueInvoke(() =>
                            {
                                try
                                {
                                    LoadRotationalFiducialImage();
                                    LoadPosition(borderCameraRotationalOffsetPosition, currFiducial.RelativePositionOffset);
                                }
                                catch (Exception ex)
                                {
                                    ex.HandleException();
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                })));

            }
        }

    }
}
