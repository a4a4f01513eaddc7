/*
 * Hosts the editor dialog for a TestImageProcessing command. The window binds to the command
 * object and moves the tester's axes to targets built from a stored camera position plus the
 * command's BaseTestVector. It also shows a camera preview and an image-processing editor that an
 * IWireDetect implementation supplies. The constructor attaches the button handlers: the motion
 * handlers run on a background task inside tester.PerformAction, and the Z-height refresh handlers
 * only record how far the derived target's z is from the current z. The tab selection handler
 * drives the workflow: the settings tab moves the stage and captures the camera position, and the
 * image-processing tab moves to the test point, optionally focuses, saves a picture and hands it
 * to the editor. Confirming writes the editor's program back and copies the settings into
 * TestImageProcessing's static Latest* values, and closing returns the stage to the sensor tool
 * position if this dialog moved it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.CameraManagementService;
using WELRORA.CondorSigma;
using WELRORA.Lights.UI.Views;
using WELRORA.Lights.UI.ViewModels;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.Lights.Common;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using static System.String;
using static WELRORA.UtilsManaged.Utils;
using static WELRORA.UtilsManaged45.Utils45;
using static WELRORA.CameraService.BackwardsCompatibility.CameraExtensions;

namespace WELRORA.AutomationImpl.CommandEditUserControls
{
    /// <summary>
    /// Interaction logic for WindowTestImageProcessing.xaml
    /// </summary>
    public partial class WindowTestImageProcessing : INotifyPropertyChanged
    {
        /// <summary>
        /// Used for motion, position reads, camera lookup and stage changes; it is assigned only in
        /// the parameterised constructor.
        /// </summary>
        private ITester _tester;
        /// <summary>
        /// The command being edited; the constructor also makes it the DataContext, so bindings in
        /// the XAML read and write this same object.
        /// </summary>
        private TestImageProcessing _testWireRecognition;
        /// <summary>
        /// Work origin for all derived targets, read from the tester after the settings tab's stage
        /// step, and only while still null. Until it is set, the go-to and refresh handlers skip
        /// their work because each tests it for null.
        /// </summary>
        private Position _camPosition;
        private Velocity _maxSpeed;
        /// <summary>
        /// Set to true only when the settings tab moved the stage to the command's stage position;
        /// the Closing handler uses it to decide whether to send the stage back to
        /// StagePosition.SensorTool.
        /// </summary>
        private bool stagePositionChanged;
        /// <summary>
        /// Camera supplied by the caller; when non-null it is preferred over the camera looked up
        /// from the stage position in the settings tab's immediate-preview branch.
        /// </summary>
        private ICameraServiceUi _camApi = null;
        /// <summary>
        /// When null, the detection feature is unavailable: the constructor shows the license
        /// message and hides the editor tab, and the image-processing tab stops before building an
        /// editor.
        /// </summary>
        private IWireDetect _wireDetectAlgorithm = null;

        /// <summary>
        /// Camera used for preview, exposure, focusing and picture capture; it stays null until the
        /// wire-detect settings tab selects one, so the camera settings button does nothing before
        /// then.
        /// </summary>
        public ICameraServiceUi SelectedCamera
        {
            get { return _selectedCamera; }
            set
            {
                // A null backing field always takes the assignment and raises PropertyChanged,
                // even when null is assigned again; otherwise an equal value is ignored and raises
                // nothing.
                if (_selectedCamera == null || !_selectedCamera.Equals(value))
                {
                    _selectedCamera = value;
                    OnPropertyChanged();
                }
            }
        }

        private ICameraServiceUi _selectedCamera;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the SelectedCamera setter
        /// raises the event with "SelectedCamera" without passing it explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Constructors
        /// <summary>
        /// Loads the XAML-defined controls and shows the configured length unit; the parameterised
        /// constructor chains here through this(), so the named controls exist before it touches
        /// them.
        /// </summary>
        public WindowTestImageProcessing()
        {
            InitializeComponent();
            textDistanceUnit.Text = UnitLengthPreset.Unit;
            stagePositionChanged = false;
        }

        /// <summary>
        /// Builds the working dialog: it stores the collaborators, checks the sensor-specific
        /// parameters and then attaches the handlers for the buttons, Unloaded and Closing.
        /// </summary>
        public WindowTestImageProcessing(Window owner, TestImageProcessing testWireRecognition,
            IWireDetect wireDetectAlgorithm,
            ITester tester, Velocity maxSpeed, ICameraServiceUi camApi) : this()
        {
            Owner = owner;
            DataContext = testWireRecognition;
            _tester = tester;
            _testWireRecognition = testWireRecognition;
            _camApi = camApi;
            // Runs only after _tester and _testWireRecognition are assigned, because it reads
            // both. Passing false keeps a tool-to-camera offset that is already programmed and
            // fills it in only when none is stored.
            CheckWireRecognitionParameters(false);

            tester.EnableJoysticks(true);
            textDistanceUnit.Text = UnitLengthPreset.Unit;
            _maxSpeed = maxSpeed;
            _wireDetectAlgorithm = wireDetectAlgorithm;
            // Without a detection algorithm the editor tab is collapsed, so the operator cannot
            // reach the image-processing workflow and sees the license message instead.
            if (wireDetectAlgorithm == null)
            {
                stackLicenseMessage.Visibility = Visibility.Visible;
                tabImageProcessingEditor.Visibility = Visibility.Collapsed;
            }

            // In case of changes in the test quadrant or test distance, update the live list on the image prossessing drawing control
            if (_testWireRecognition != null)
            {
                // Re-sends the whole command to the detector whenever TestQuadrant or DistanceFrom
                // changes, so the detector's drawing settings follow edits made in the quadrant
                // control or bound fields; other property changes are ignored.
                _testWireRecognition.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "TestQuadrant" || e.PropertyName == "DistanceFrom")
                    {
                        if (wireDetectAlgorithm != null)
                        {
                            wireDetectAlgorithm.SetDetectionControlSettings(_testWireRecognition);
                        }
                    }
                };
                // The quadrant control receives the same command instance, so a quadrant choice
                // changes the command directly and triggers the handler above.
                groupQuadrant.Content = new UserControlTestQuadrantChoice(_testWireRecognition);
            }
            // Clears the hosted preview and quadrant controls when the window unloads, detaching
            // them from this window's visual tree.
            Unloaded += (s, e) =>
            {
                contCameraPreview.Content = null;
                groupQuadrant.Content = null;
            };
            // Accepts the dialog. If the editor is hosted and a detector exists, the editor's
            // program is written back into the command first. The settings are then stored with
            // false, which keeps the exposure parameters captured when the image-processing tab
            // was entered instead of re-reading them from the camera.
            ButtonOK.Click += (s, e) =>
            {
                OperatorLogSend(this, "ButtonOK_Click");
                try
                {
                    // Null whenever the image-processing tab is not showing an editor, because
                    // leaving that tab clears groupImageProcessEditor.Content.
                    var uie = groupImageProcessEditor.Content as UIElement;
                    if (_wireDetectAlgorithm != null && uie != null)
                    {
                        _wireDetectAlgorithm.SetImageProcessProgramAsByteArray(uie, null);
                    }

                    DialogResult = true;
                    StoreCurrentWireRecognitionParameters(false);
                    Close();
                }
                catch (Exception exception)
                {
                    // Any failure is passed to HandleException, and the window stays open.
                    exception.HandleException();
                }
            };
            // Opens a small window for the selected camera: an Advanced button plus a light
            // control built from the lights that the camera management service links to the
            // camera's serial number. Nothing happens while no camera is selected.
            buttonCameraSettings.Click += (s, e) =>
            {
                OperatorLogSend(this, "buttonCameraSettings");
                try
                {
                    if (SelectedCamera != null)
                    {
                        UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(this);
                        var myStackPanel = new StackPanel();
                        var buttonAdvanced = new Button { Content = "Advanced" };
                        // Opens the camera's own parameter UI in a second modal window on top of
                        // the camera parameters window.
                        buttonAdvanced.Click += (s2, e2) =>
                        {
                            var uie = SelectedCamera.GetUiElementCameraParameters();
                            Utils.GetSimpleWindowClose("Advanced camera parameters", uie, this, true)
                                .ShowDialog();
                        };
                        var lightsForCamera =  tester.CameraManagementService.GetLightsForCamera(SelectedCamera.GetSerialNumber()).ToList();
                        var lightControl = new UserControlLight() {DataContext = new ViewModelLights(lightsForCamera)};
                        myStackPanel.Children.Add(buttonAdvanced);
                        myStackPanel.Children.Add(lightControl);

                        // Add the control to the window
                        Utils.GetSimpleWindowClose("Camera parameters", myStackPanel, this, true)
                                .ShowDialog();
                    }
                }
                catch (Exception exception)
                {
                    exception.HandleException();
                }
            };
            // Moves to the test point without any Z-height offset: x, y and z are _camPosition
            // plus BaseTestVector, and p is kept. For example, a camera position of (10, 20, 5)
            // and a vector of (1.5, -2, 0.3) give (11.5, 18, 5.3). The work runs on a thread-pool
            // task so the UI stays responsive, and exceptions are caught inside it, so the awaited
            // task never faults.
            buttonGoToDistPerc.Click += async (s, e) =>
            {
                OperatorLogSend(this, "buttonGoToDistPerc_Click");
                await Task.Factory.StartNew(() =>
                {
                    LogStartBackgroundTask();

                    try
                    {
                        // The move is wrapped in tester.PerformAction, like the other motion
                        // handlers; the refresh handlers below only read positions and do not use
                        // it.
                        tester.PerformAction(() =>
                        {
                            var posTarget = _camPosition;
                            var baseTestVectorTarget = testWireRecognition.BaseTestVector;
                            if (posTarget != null && baseTestVectorTarget != null)
                            {
                                var posTargetGoal = new Position
                                {
                                    x = posTarget.x + baseTestVectorTarget.x,
                                    y = posTarget.y + baseTestVectorTarget.y,
                                    z = posTarget.z + baseTestVectorTarget.z,
                                    p = posTarget.p,
                                };

                                _tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(posTargetGoal));
                            }
                        });
                    }
                    catch (Exception exception)
                    {
                        exception.HandleException();
                    }
                }).ConfigureAwait(false);
            };
            // Records ZHeightFromTestPoint as target z minus current z. In wire-detect mode the
            // target is _camPosition plus BaseTestVector; otherwise it is _camPosition itself. For
            // example, a target z of 5.3 and a current z of 3.3 store 2.0, and Goto Z height later
            // moves to 5.3 - 2.0 = 3.3, which is the height that was current when the refresh ran.
            buttonRefreshZHeight.Click += async (s, e) =>
            {
                OperatorLogSend(this, "buttonRefreshZHeight_Click");
                await Task.Factory.StartNew(() =>
                {
                    LogStartBackgroundTask();

                    try
                    {
                        // The current position is read before the target is derived; only its z is
                        // used.
                        var posNow = _tester.GetPosition(true);
                        var posWork = _camPosition;

                        // If in wire detection mode, the re-evaluate the wire tip position
                        if (_testWireRecognition.WireDetectMode)
                        {
                            // Get the vector to the wire tip at test quadrant, distance and Z-height calculated to be
                            // at or very close to the wire tip 
                            var baseTestVectorTarget = testWireRecognition.BaseTestVector;
                            // If the camera position has not been captured yet or the command has
                            // no base vector, the stored Z height is left unchanged.
                            if (posWork != null && baseTestVectorTarget != null)
                            {
                                var posTargetGoal = new Position
                                {
                                    x = posWork.x + baseTestVectorTarget.x,
                                    y = posWork.y + baseTestVectorTarget.y,
                                    z = posWork.z + baseTestVectorTarget.z,
                                    p = posWork.p,
                                };

                                // Update the Z-height
                                _testWireRecognition.ZHeightFromTestPoint = posTargetGoal.z - posNow.z;
                            }
                        }
                        // If not in wire detection mode take he work position as a starting point and set that as the target
                        else
                        {
                            if (posWork != null)
                            {
                                // Outside wire-detect mode the target is a plain copy of the work
                                // position, so only posWork.z affects the result.
                                var posTargetGoal = new Position
                                {
                                    x = posWork.x,
                                    y = posWork.y,
                                    z = posWork.z,
                                    p = posWork.p,
                                };

                                _testWireRecognition.ZHeightFromTestPoint = posTargetGoal.z - posNow.z;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        exception.HandleException();
                    }
                }).ConfigureAwait(false);
            };
            // Counterpart of Refresh Z height: it moves to the same derived target with
            // ZHeightFromTestPoint subtracted from z, while x, y and p come from the target
            // unchanged.
            buttonGotoZHeight.Click += async (s, e) =>
            {
                OperatorLogSend(this, "buttonGotoZHeight_Click");
                await Task.Factory.StartNew(() =>
                {
                    LogStartBackgroundTask();

                    try
                    {
                        tester.PerformAction(() =>
                        {
                            var posTarget = _camPosition;

                            // If in wire detection mode, the re-evaluate the wire tip position
                            if (_testWireRecognition.WireDetectMode)
                            {
                                // Get the vector to the wire tip at test quadrant, distance and Z-height calculated to be
                                // at or very close to the wire tip 
                                var baseTestVectorTarget = testWireRecognition.BaseTestVector;
                                // In wire-detect mode x and y match the GoToDistPerc target, so
                                // only the height differs between the two buttons.
                                if (posTarget != null && baseTestVectorTarget != null)
                                {
                                    var posTargetGoal = new Position
                                    {
                                        x = posTarget.x + baseTestVectorTarget.x,
                                        y = posTarget.y + baseTestVectorTarget.y,
                                        z = posTarget.z + baseTestVectorTarget.z - _testWireRecognition.ZHeightFromTestPoint,
                                        p = posTarget.p,
                                    };

                                    _tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(posTargetGoal));
                                }
                            }
                            // If not in wire detection mode take the work position as a starting point and set that as the target
                            else
                            {
                                // Outside wire-detect mode the move stays at the camera position's
                                // x and y and lowers z by the stored Z height.
                                if (posTarget != null)
                                {
                                    var posTargetGoal = new Position
                                    {
                                        x = posTarget.x,
                                        y = posTarget.y,
                                        z = posTarget.z - _testWireRecognition.ZHeightFromTestPoint,
                                        p = posTarget.p,
                                    };

                                    _tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(posTargetGoal));
                                }
                            }
                        });
                    }
                    catch (Exception exception)
                    {
                        exception.HandleException();
                    }
                }).ConfigureAwait(false);
            };
            
            // Same derivation as Refresh Z height, but the difference from the current z is stored
            // in SafeZheight, so the two heights can be taught independently.
            buttonRefreshSafeZHeight.Click += async (s, e) =>
            {
                OperatorLogSend(this, "buttonRefreshSafeZHeight_Click");
                await Task.Factory.StartNew(() =>
                {
                    LogStartBackgroundTask();

                    try
                    {
                        var posNow = _tester.GetPosition(true);
                        var posWork = _camPosition;

                        // If in wire detection mode, the re-evaluate the wire tip position
                        if (_testWireRecognition.WireDetectMode)
                        {
                            // Get the vector to the wire tip at test quadrant, distance and Z-height calculated to be
                            // at or very close to the wire tip 
                            var baseTestVectorTarget = testWireRecognition.BaseTestVector;
                            // No update happens until both the camera position and the base vector
                            // are available.
                            if (posWork != null && baseTestVectorTarget != null)
                            {
                                var posTargetGoal = new Position
                                {
                                    x = posWork.x + baseTestVectorTarget.x,
                                    y = posWork.y + baseTestVectorTarget.y,
                                    z = posWork.z + baseTestVectorTarget.z,
                                    p = posWork.p,
                                };

                                // Update the Z-height
                                _testWireRecognition.SafeZheight = posTargetGoal.z - posNow.z;
                            }
                        }
                        // If not in wire detection mode take he work position as a starting point and set that as the target
                        else
                        {
                            // Outside wire-detect mode only the work position's z matters for the
                            // safe height.
                            if (posWork != null)
                            {
                                var posTargetGoal = new Position
                                {
                                    x = posWork.x,
                                    y = posWork.y,
                                    z = posWork.z,
                                    p = posWork.p,
                                };

                                _testWireRecognition.SafeZheight = posTargetGoal.z - posNow.z;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        exception.HandleException();
                    }
                }).ConfigureAwait(false);
            };
            // Counterpart of Refresh safe Z height: it moves to the derived target with
            // SafeZheight subtracted from z, taking the same branches as Goto Z height.
            buttonGotoSafeZHeight.Click += async (s, e) =>
            {
                OperatorLogSend(this, "buttonGotoSafeZHeight_Click");
                await Task.Factory.StartNew(() =>
                {
                    LogStartBackgroundTask();

                    try
                    {
                        tester.PerformAction(() =>
                        {
                            var posTarget = _camPosition;

                            // If in wire detection mode, the re-evaluate the wire tip position
                            if (testWireRecognition.WireDetectMode)
                            {
                                // Get the vector to the wire tip at test quadrant, distance and Z-height calculated to be
                                // at or very close to the wire tip 
                                var baseTestVectorTarget = testWireRecognition.BaseTestVector;
                                if (posTarget != null && baseTestVectorTarget != null)
                                {
                                    var posTargetGoal = new Position
                                    {
                                        x = posTarget.x + baseTestVectorTarget.x,
                                        y = posTarget.y + baseTestVectorTarget.y,
                                        z = posTarget.z + baseTestVectorTarget.z - _testWireRecognition.SafeZheight,
                                        p = posTarget.p,
                                    };

                                    _tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(posTargetGoal));
                                }
                            }
                            // If not in wire detection mode take he work position as a starting point and set that as the target
                            else
                            {
                                if (posTarget != null)
                                {
                                    var posTargetGoal = new Position
                                    {
                                        x = posTarget.x,
                                        y = posTarget.y,
                                        z = posTarget.z - _testWireRecognition.SafeZheight,
                                        p = posTarget.p,
                                    };

                                    _tester.GotoPositionMaxSpeed(new PositionWithEnabledAxes(posTargetGoal));
                                }
                            }
                        });
                    }
                    catch (Exception exception)
                    {
                        exception.HandleException();
                    }
                }).ConfigureAwait(false);
            };
            // Skips all stage handling when the tester is at its tool position. Otherwise it
            // disables the wire-detect editor and returns to StagePosition.SensorTool only if the
            // settings tab changed the stage. Because the handler is async, the Closing event
            // returns at the first await and the window closes without waiting for that move.
            Closing += async (s, e) =>
            {
                Trace.WriteLine("WindowWireRecognition_Closing");
                if (!_tester.IsAtToolPosition) // If we are in measure position, don't try to move or change controls
                {
                    editWireDetect.IsEnabled = false;
                    await Task.Factory.StartNew(() =>
                    {
                        LogStartBackgroundTask();

                        try
                        {
                            if (stagePositionChanged)
                            {
                                tester.PerformAction(() => { tester.ToStagePosition(StagePosition.SensorTool); });
                            }
                        }
                        catch (Exception exception)
                        {
                            exception.HandleException();
                        }
                    }).ConfigureAwait(false);
                }
            };
        }
        #endregion // constructors

        #region Miscellaneous Methods
        /// <summary>
        /// The position becomes the border's DataContext before the read-only vector control is
        /// placed inside, so the child inherits it as its DataContext.
        /// </summary>
        private void LoadPosition(Border element, Position position)
        {
            element.DataContext = position;
            var uc = new UserControlBaseXYZPVectorUserUnits {IsReadOnly = true};
            element.Child = uc;
        }
        /// <summary>
        /// store Wire recognition system settings
        /// </summary>
        /// <param name="forceStorageOfExposureParameters"></param>
        private void StoreCurrentWireRecognitionParameters(bool forceStorageOfExposureParameters)
        {
            // harvest the currently applied exposure parameters, only if requested
            if (forceStorageOfExposureParameters && SelectedCamera != null)
            {
                // Exposure parameters are read back from the camera only when forced and a camera
                // is selected. The image-processing tab passes true so that the exposure used for
                // the captured picture is kept, while the OK button passes false.
                _testWireRecognition.ExposureParameters = SelectedCamera.GetExposureParameters();
            }

            // Record the current settings
            TestImageProcessing.LatestExposureParameters = _testWireRecognition.ExposureParameters;
            // These Latest* members are static on TestImageProcessing, so the stored values
            // outlive this dialog and are shared by all code that reads them.
            TestImageProcessing.LatestDistanceFrom = _testWireRecognition.DistanceFrom;
            TestImageProcessing.LatestDistancePercentage = _testWireRecognition.DistanceFromStartPointAsPercentage;
            TestImageProcessing.LatestStagePosition = _testWireRecognition.StagePosition;
            TestImageProcessing.LatestZHeight = _testWireRecognition.ZHeightFromTestPoint;
            TestImageProcessing.LatestSafeZHeight = _testWireRecognition.SafeZheight;
            TestImageProcessing.LatestEndPoint = _testWireRecognition.EndPoint;
            TestImageProcessing.LatestMaxDistance = _testWireRecognition.MaxDistance;
            TestImageProcessing.LatestWireLength = _testWireRecognition.WireLength;
            TestImageProcessing.LatestImagingProcessing = _testWireRecognition.ImageProcessingProgram;
            TestImageProcessing.LatestWireDetectMode = _testWireRecognition.WireDetectMode;
            TestImageProcessing.LatestAutoFocus = _testWireRecognition.AutoFocus;
            TestImageProcessing.LatestTestQuadrant = _testWireRecognition.TestQuadrant;
            TestImageProcessing.LatestWireLength = _testWireRecognition.WireLength;
        }
        /// <summary>
        /// Check it the wire recognition parameters are still valid in combination with the current sensor
        /// and update them when necessary.
        /// </summary>
        /// <param name="setOffset">When set to true the tool to camera offset will always be set</param>
        private void CheckWireRecognitionParameters(bool setOffset)
        {
            // Stays null unless an active sensor assembly with a sensor is found, in which case
            // the programmed offset below is left untouched.
            BasePELVILIAVector offset = null;
            try
            {
                // Access the sensor for this sensor assembly. Checks in PELVILIATester automatically verify whether we are in measure or calibration mode
                var sa = _tester.CurrentlyActiveSensorAssembly;
                // The sensor assembly is taken from the tester; when none is active, none of the
                // sensor fields on the command are updated.
                if (sa != null)
                {
                    var sensor = sa.Sensor; // Note that there is a naming conflict in the function arguments, so renaming to sensor in this function;
                    if (sensor != null)
                    {
                        // The offset is looked up for this sensor's serial number, the command's
                        // stage position and its start point, and the sensor serial number, force
                        // range and sensor type are copied onto the command alongside it.
                        offset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(sensor.SerialNumber, _testWireRecognition.StagePosition, _testWireRecognition.StartPoint, true);
                        _testWireRecognition.SensorSerialNumber = sensor.SerialNumber;
                        // never let the ui automatically reset this to zero
                        _testWireRecognition.ForceRange = sa.GetForceRange();
                        _testWireRecognition.SensorType = sa.GetSensorType();
                    }
                }
                
                // If the offset is availbale, set this in the wire recognition parameters
                if (offset != null && (_testWireRecognition.ProgrammedToolToCameraOffset==null||setOffset))
                {
                    // The offset is wrapped in a new BaseXYZPVector. It is written only when the
                    // command has none yet or when setOffset is true, so with the constructor's
                    // false an existing programmed offset is kept.
                    _testWireRecognition.ProgrammedToolToCameraOffset=new BaseXYZPVector(offset);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported through HandleException and swallowed, so the dialog still
                // opens with whatever values were already set.
                ex.HandleException();
            }
        }
        #endregion // miscellaneous methods

        /// <summary>
        /// The values equal the tab indices 0, 1 and 2 of tabWireDetect; the selection handler
        /// compares SelectedIndex against them, so the tab order in the XAML must match this order.
        /// </summary>
        enum ENTabChoices
        {
            TabTestParameters = 0,
            TabWireDetectSettings,
            TabImageProcessing,
        };
        /// <summary>
        /// Index of the last tab whose work finished. The settings and image-processing tabs skip
        /// their move and capture when reselected while this still equals their index, and early
        /// returns leave it unchanged, so selecting the tab again retries.
        /// </summary>
        int _prevTabIndex = 0;
        enum tabEnums
        {
            Method,
            Settings,
            Camera,
        };
        /// <summary>
        /// Runs the workflow for the selected tab. The OriginalSource check ignores
        /// SelectionChanged events that bubble up from selectors inside the tabs, and IsLoaded
        /// ignores selections made before the control is loaded. The whole window is disabled while
        /// the handler runs and is re-enabled in finally, including on early returns.
        /// </summary>
        private async void tabWireDetect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabWireDetect.IsLoaded && e.OriginalSource == tabWireDetect)
            {
                OperatorLogSend(this, "tabWireDetect_SelectionChanged");
                IsEnabled = false;
                try
                {
                    // Clear out image processing editor
                    if (tabWireDetect.SelectedIndex < (int)ENTabChoices.TabImageProcessing)
                    {
                        // Leaving the image-processing tab for tab 0 or 1 writes the editor's
                        // program back into the command and removes the editor, so returning to
                        // that tab builds a fresh editor from a newly captured picture.
                        if (groupImageProcessEditor != null)
                        {
                            var uieImageProcessingEdit = groupImageProcessEditor.Content as UIElement;
                            if (uieImageProcessingEdit != null && _wireDetectAlgorithm != null)
                            {
                                _wireDetectAlgorithm.SetImageProcessProgramAsByteArray(uieImageProcessingEdit, null);
                            }

                            groupImageProcessEditor.Content = null;
                        }

                    }

                    // The test parameters tab rebuilds the quadrant graphic on every selection;
                    // unlike the other tabs it is not guarded by _prevTabIndex.
                    if (tabWireDetect.SelectedIndex == (int)ENTabChoices.TabTestParameters)
                    {
                        OperatorLogSend(this,$"Tab {ENTabChoices.TabTestParameters} is selected");
                        if (_testWireRecognition != null)
                        {
                            Trace.WriteLine($"Test quadrant set to {_testWireRecognition.TestQuadrant}");

                            // Update the quadrant choice graphic
                            groupQuadrant.Content = new UserControlTestQuadrantChoice(_testWireRecognition);
                        }
                        _prevTabIndex = tabWireDetect.SelectedIndex;
                    }
                    else if (tabWireDetect.SelectedIndex == (int)ENTabChoices.TabWireDetectSettings)
                    {
                        if (tabWireDetect.SelectedIndex != _prevTabIndex)
                        {
                            OperatorLogSend(this,$"Tab {ENTabChoices.TabWireDetectSettings} is selected");
                            // An immediate preview is shown only when the tester is not at its
                            // tool position and the stage is already at the command's stage
                            // position; otherwise the camera is chosen after the stage move below.
                            if (!_tester.IsAtToolPosition && _tester.CurrentStagePosition == _testWireRecognition.StagePosition)
                            {
                                // Apply the right camera type
                                if (_camApi != null)
                                {
                                    SelectedCamera = _camApi;
                                }
                                else
                                {
                                    SelectedCamera = _tester.CameraFromStagePosition(_testWireRecognition.StagePosition);
                                }
                                // The command's stored exposure is applied only when it has one;
                                // otherwise the camera keeps its current settings.
                                if (_testWireRecognition.ExposureParameters != null)
                                {
                                    // Apply the correct exposure parameters to the camera
                                    _tester.ApplyCameraParameters(SelectedCamera,
                                        _testWireRecognition.ExposureParameters, null, null);
                                }
                                contCameraPreview.Content = SelectedCamera.GetUiElementCameraPreview();
                            }

                            // In parallel, move to distance view position
                            await Task.Factory.StartNew(() =>
                            {
                                LogStartBackgroundTask();
                                try
                                {
                                    var isStagePositionAlreadyCorrect =
                                        _tester.CurrentStagePosition == _testWireRecognition.StagePosition;
                                    if (!isStagePositionAlreadyCorrect)
                                    {
                                        // ask the camera service to adapt to the
                                        SelectedCamera=_tester.CameraFromStagePosition(_testWireRecognition.StagePosition);
                                        if(SelectedCamera!=null && _testWireRecognition.ExposureParameters!=null)
                                            _tester.ApplyCameraParameters(SelectedCamera,
                                                _testWireRecognition.ExposureParameters, null, null);
                                        _tester.PerformAction(() =>
                                        {
                                            _tester.ToStagePosition(_testWireRecognition.StagePosition);
                                        });
                                        stagePositionChanged = true;
                                    }
                                    if (_camPosition == null)
                                    {
                                        _camPosition = _tester.GetPosition(true);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    exception.HandleException();
                                }
                            }).ConfigureAwait(true);
                            // The preview is rebuilt with the tester's focus service once the
                            // stage step is done, replacing any preview shown earlier.
                            if (SelectedCamera != null)
                                contCameraPreview.Content = SelectedCamera.GetUiElementCameraPreview(_tester.CameraFocusService);
                            _prevTabIndex = tabWireDetect.SelectedIndex;
                        }
                    }
                    // After a change of settings, apply the wire detection + move to view position
                    else if (tabWireDetect.SelectedIndex == (int)ENTabChoices.TabImageProcessing)
                    {
                        if (tabWireDetect.SelectedIndex != _prevTabIndex)
                        {
                            OperatorLogSend(this, $"Tab {ENTabChoices.TabImageProcessing} is selected");
                            // Tells the detector whether the command runs in wire-detect mode
                            // before the editor is built.
                            _wireDetectAlgorithm.WireDetect = _testWireRecognition.WireDetectMode;

                            // Capture the original picture 
                            string pictPath = Path.Combine(TestImageProcessing.HalconPath, "halcon.png");
                            TestImageProcessing.LatestStagePosition = _testWireRecognition.StagePosition;
                            TestImageProcessing.LatestExposureParameters = _testWireRecognition.ExposureParameters;

                            // Destroy previous image in case the image capturing fails
                            if (File.Exists(pictPath))
                            {
                                try
                                {
                                    // A failed delete is reported but does not stop the capture
                                    // attempt.
                                    File.Delete(pictPath);
                                }
                                catch (Exception exception)
                                {
                                    exception.HandleException();
                                }
                            }

                            Trace.WriteLine($"Test quadrant set to {_testWireRecognition.TestQuadrant}");

                            // Store all the current settings before moving to the location, so in the end only the properties that have been
                            // newly set will be evaluated and change the behavior of the command and only the current values for the other
                            // settings will be stored
                            StoreCurrentWireRecognitionParameters(true);

                            // Without a selected camera there is no move and no capture, so the
                            // picture file is absent and the handler returns at the File.Exists
                            // check.
                            if (SelectedCamera != null)
                            {
                                // Move to location to measure the pixellength
                                await Task.Run(async () =>
                                {
                                    LogStartBackgroundTask("focussing");
                                    try
                                    {
                                        try
                                        {
                                            // Move to location and focus in parallel thread in quadrant
                                            await _tester.PerformActionAsync(async () =>
                                            {
                                                // In wire-detect mode the target matches Goto Z
                                                // height: _camPosition plus BaseTestVector, with z
                                                // lowered by ZHeightFromTestPoint. Outside that mode
                                                // it moves to _camPosition itself, and unlike Goto Z
                                                // height it does not subtract the Z height.
                                                var posTarget = _camPosition;

                                                //Move to desired location
                                                if (_testWireRecognition.WireDetectMode)
                                                {
                                                    var baseTestVector = _testWireRecognition.BaseTestVector;
                                                    if (posTarget != null && baseTestVector != null)
                                                    {
                                                        var posTargetGoal = new Position
                                                        {
                                                            x = posTarget.x + baseTestVector.x,
                                                            y = posTarget.y + baseTestVector.y,
                                                            z = posTarget.z + baseTestVector.z -
                                                                _testWireRecognition.ZHeightFromTestPoint,
                                                            p = posTarget.p,
                                                        };

                                                        _tester.GotoPositionMaxSpeed(
                                                            new PositionWithEnabledAxes(posTargetGoal));
                                                        // Find focus to have proper pixel-measurement
                                                        if (_testWireRecognition.AutoFocus)
                                                        {
                                                            // Focus is searched only when AutoFocus is set, so
                                                            // the picture used for the pixel measurement is
                                                            // taken in focus.
                                                            await _tester.FindFocusUnconditionallyAsync(
                                                                    SelectedCamera, CancellationToken.None)
                                                                .ConfigureAwait(false);
                                                        }
                                                    }
                                                }
                                                else if (posTarget != null)
                                                {
                                                    _tester.GotoPositionMaxSpeed(
                                                        new PositionWithEnabledAxes(posTarget));
                                                    // Find focus to have proper pixel-measurement
                                                    if (_testWireRecognition.AutoFocus)
                                                    {
                                                        await _tester.FindFocusUnconditionallyAsync(SelectedCamera,
                                                                CancellationToken.None)
                                                            .ConfigureAwait(false);
                                                    }
                                                }
                                            }).ConfigureAwait(false);
                                        }
                                        catch (Exception exception)
                                        {
                                            // Move or focus failures are reported here, and the
                                            // finally block below still captures a picture at
                                            // wherever the stage ended up.
                                            exception.HandleException();
                                        }
                                    }
                                    finally
                                    {
                                        //Capture picture to measure pixellength
                                        var pixelDist = (await SelectedCamera.SaveCameraPictureAsync(this, pictPath, SelectedCamera.GetDefaultImageFormat()).ConfigureAwait(false))
                                            .Item1;
                                        // PixelDist is DistanceFrom divided by the first item
                                        // returned by the save call. For example, a DistanceFrom
                                        // of 2.0 and a returned value of 400 give 0.005. An
                                        // exception from the capture leaves this task and reaches
                                        // the outer catch of the handler.
                                        _testWireRecognition.PixelDist = _testWireRecognition.DistanceFrom / pixelDist;
                                    }
                                });
                            }

                            // Replace the target UserControl by the test control and show the right dialog
                            // confirm the file exists, return if not
                            if (!File.Exists(pictPath))
                            {
                                // Returning here leaves _prevTabIndex unchanged, so selecting the
                                // tab again repeats the move and capture.
                                Trace.WriteLine($"Picture path not valid: {pictPath} ");
                                return;
                            }

                            // Guards the editor calls below; the capture above can still run
                            // without a detector.
                            if (_wireDetectAlgorithm == null)
                            {
                                Trace.WriteLine("Image detect algorithm not available. Make sure to enable this feature under the software settings");
                                return;
                            }

                            // Show the control
                            var uieImageProcessingEdit = _wireDetectAlgorithm.GetImageProcessEditorControl(new UserControlTestQuadrantChoice(_testWireRecognition));

                            // The editor receives its own new quadrant control bound to the same
                            // command, separate from the one in groupQuadrant.
                            if (uieImageProcessingEdit != null)
                            {
                                // Loads the captured picture and the command into the editor. The
                                // command is also passed through an as-cast to
                                // IImageProsessingTestOffsets, which yields null if it does not
                                // implement that interface.
                                _wireDetectAlgorithm.SetImageProcessEditControl(uieImageProcessingEdit, pictPath,
                                    _testWireRecognition, _testWireRecognition as IImageProsessingTestOffsets);
                                groupImageProcessEditor.Content = uieImageProcessingEdit;
                            }
                            // Recorded only after the editor is shown, so this tab's work is not
                            // repeated until another tab has been selected.
                            _prevTabIndex = tabWireDetect.SelectedIndex;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any failure in the tab workflow is reported, and the finally block
                    // re-enables the window.
                    exception.HandleException();
                }
                finally
                {
                    IsEnabled = true;
                }
            }
        }
    }
}
