/*
 * View model for a modal window in which the operator locates a fiducial with a live camera
 * control and the stage joysticks. The constructor marks each of the tester's fiducial recognition
 * APIs as valid or not, then sets up the commands and bindable state. Load, on a worker thread,
 * enables standby time and the joysticks and stores the old joystick state and speeds; UnLoad
 * waits for that work and restores them. The result starts as Cancel, only the two OK commands
 * change it, and callers read it through GetLocatorresult after the window has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using AutomationModel.Services;
using WELRORA.BridgeInterfaces;
using WELRORA.ImageProcessing.Models;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.CameraService;
using WELRORA.CameraManagementService;

namespace AutomationModel.ViewModels
{
    public sealed class ViewModelFiducialLocator : ViewModelBase
    {

        /// <summary>
        /// Written by Load and read by UnLoad. It decides whether UnLoad turns the joysticks off
        /// again, so joysticks that were already on before the window opened stay on afterwards.
        /// </summary>
        bool joysticksEnabledBeforeDisplayingWindow;
        /// <summary>
        /// Speeds returned by AssignProperJoystickSpeeds in Load, which UnLoad hands back to
        /// restore the speeds that were active before the window opened.
        /// </summary>
        private IList<double> previousJoystickSpeeds;
        /// <summary>
        /// Task started by Load; UnLoad waits for it before reading the stored state.
        /// </summary>
        private Task loadTask;

        public BaseFiducial Fiducial { get; private set; }
        public ITester Tester { get; private set; }

        private Visibility _visibilityMoveAxesButton;

        public Visibility VisibilityMoveAxesButton
        {
            get { return _visibilityMoveAxesButton; }
            set
            {
                if (_visibilityMoveAxesButton != value)
                {
                    _visibilityMoveAxesButton = value;
                    OnPropertyChanged("VisibilityMoveAxesButton");
                }
            }
        }

        private IEnumerable<IHasUIElementForStatusbar> _componentsWithStatusBar;
        public IEnumerable<IHasUIElementForStatusbar> ComponentsWithStatusBar
        {
            get { return _componentsWithStatusBar; }
            set
            {
                if (_componentsWithStatusBar != value)
                {
                    _componentsWithStatusBar = value;
                    OnPropertyChanged("ComponentsWithStatusBar");
                }
            }
        }

        private UIElement _cameraControl;
        public UIElement CameraControl
        {
            get { return _cameraControl; }
            private set
            {
                _cameraControl = value;
                OnPropertyChanged("CameraControl");
            }
        }

        private string _fiducialName;
        public string FiducialName
        {
            get { return _fiducialName; }
            set
            {
                if (_fiducialName != value)
                {
                    _fiducialName = value;
                    OnPropertyChanged("FiducialName");
                }
            }
        }

        public string LocatorTitle
        {
            get
            {
                // The text after the dash comes from Fiducial, so it is empty when Fiducial is
                // null. For example, with FiducialName "A" and a fiducial named "F1", the resource
                // string is filled with "A - F1".
                return string.Format(Resources.ViermodelFiducialLocator_WindowTitle, FiducialName + " - " + Fiducial?.FiducialName);
            }
        }

        public Visibility ShowOkayAndVerifyButton
        {
            get
            {
                // Collapsed for null and for any BaseFiducial that is not a Fiducial (or a type
                // derived from it). This is the same test the constructor uses to set
                // ValidFiducialSet.
                if (!(Fiducial is Fiducial))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public ICommand StopBuzzerCommand { get; private set; }
        public ICommand MoveAxesCommand { get; private set; }
        public ICommand OKWithoutVerificationCommand { get; private set; }
        public ICommand OKWithVerificationCommand { get; private set; }
        public ICommand LoadCommand { get; private set; }
        public ICommand UnLoadCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Stays Cancel unless one of the OK commands runs, so closing the window any other way
        /// reports Cancel.
        /// </summary>
        ENFiducialLocatorResult _result = ENFiducialLocatorResult.Cancel;

        public ViewModelFiducialLocator(BaseFiducial fiducial, ITester tester, UIElement cameracontrol, string fiducialname)
        {
            _result = ENFiducialLocatorResult.Cancel;
            // Runs before the null check below, for every recognition API of the tester, so each
            // one learns whether the fiducial is a Fiducial.
            foreach (var fidrecognitionapi in tester.FiducialRecognitionApis)
            {
                fidrecognitionapi.ValidFiducialSet = fiducial is Fiducial;
            }

            // When either argument is null, nothing below runs: the commands, camera control and
            // status bar components all stay null.
            if (fiducial != null && tester != null)
            {
                FiducialName = fiducialname;
                InitCommands();
                Tester = tester;
                Fiducial = fiducial;
                CameraControl = cameracontrol;

                // The move-axes button is shown only when the tester allows joystick control at
                // the OperatorWithMachineMoveAndAccess level, the same level that Load requests.
                VisibilityMoveAxesButton = tester != null && tester.JoystickControlAllowed(OperatorJoystickSpeedRequestLevel.OperatorWithMachineMoveAndAccess) ? Visibility.Visible : Visibility.Collapsed;

                ComponentsWithStatusBar = Tester.GetComponentsWithStatusBarForModalWindows();
            }
        }

        public override void InitCommands()
        {
            var prefix = "ViewModelFiducialLocator";
            
            // Each private factory method is called once here and returns the lambda the command
            // runs. Load and UnLoad take no parameter and are wrapped in RelayCommand.
            MoveAxesCommand = new DelegateCommand(MoveAxes(), prefix + ".MoveAxes");
            OKWithoutVerificationCommand = new DelegateCommand(OKWithoutVerification(), prefix + ".OKWithoutVerification");
            OKWithVerificationCommand = new DelegateCommand(OKWithVerification(), prefix + ".OKWithVerification");
            LoadCommand = new RelayCommand(Load, prefix + ".Load");
            UnLoadCommand = new RelayCommand(UnLoad, prefix + ".UnLoad");
            CloseCommand = new DelegateCommand(Close(), prefix + ".Close");
        }

        private Action<object> Close()
        {
            return x =>
            {
                // Used as a closing handler: while Tester.MachineBusy is true, setting Cancel
                // keeps the window open. Any argument that is not a CancelEventArgs is ignored.
                var y = x as CancelEventArgs;
                if (y != null)
                    y.Cancel = Tester.MachineBusy;
            };
        }

        private Action<object> MoveAxes()
        {
            return x =>
            {
                var parentWindow = x as Window;
                // Show returns immediately, so the joystick window stays open next to this one and
                // does not block it.
                if (parentWindow != null)
                    Utils.GetSimpleWindowClose(Resources.Move_stage_by_pressing_arrow_keys, Tester.UserControlJoySticks, parentWindow, true).Show();
            };
        }

        private Action<object> OKWithoutVerification()
        {
            return x =>
            {
                // The result is stored before the window closes, so GetLocatorresult already
                // returns Confirm once Close has run.
                _result = ENFiducialLocatorResult.Confirm;
                var parentWindow = x as Window;
                if (parentWindow != null)
                    parentWindow.Close();
            };
        }

        private Action<object> OKWithVerification()
        {
            return x =>
            {
                // Same as OKWithoutVerification, except that the result is ConfirmVerify.
                _result = ENFiducialLocatorResult.ConfirmVerify;
                var parentWindow = x as Window;
                if (parentWindow != null)
                    parentWindow.Close();
            };
        }

        private void Load()
        {
            // Runs on a worker thread; UnLoad waits for this task before it reads the joystick
            // state and speeds.
            loadTask = Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Set SystemState", "Load");
                try
                {
                    // Standby time is enabled while the window is open; UnLoad disables it again.
                    this.Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Enabled);
                    joysticksEnabledBeforeDisplayingWindow = Tester.JoysticksEnabled;
                    if (!joysticksEnabledBeforeDisplayingWindow)
                    {
                        // The joysticks are enabled only when they were off, and this is recorded
                        // so UnLoad turns off only what Load turned on.
                        Tester.EnableJoystickAsyncEvenWhenRunningUserRemoteControl(OperatorJoystickSpeedRequestLevel.OperatorWithMachineMoveAndAccess);
                    }
                    previousJoystickSpeeds = Tester.AssignProperJoystickSpeeds(OperatorJoystickSpeedRequestLevel.OperatorWithMachineMoveAndAccess);
                }
                catch (Exception ex)
                {
                    // Every exception is handled inside the task, so the task does not fault
                    // because of it and UnLoad's Wait does not rethrow it.
                    ex.HandleException();
                }
            });
        }

        private void UnLoad()
        {
            // The task is captured before UnLoad's own task starts, so it waits for the Load task
            // that exists at the moment UnLoad is called.
            var pendingLoad = loadTask;
            Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Set SystemState", "UnLoad");
                try
                {
                    // Waiting first keeps the restore steps from running before Load has stored
                    // joysticksEnabledBeforeDisplayingWindow and previousJoystickSpeeds. If Load
                    // never ran, nothing is awaited.
                    if (pendingLoad != null)
                        pendingLoad.Wait();
                    this.Tester.SetSystemStateStandByTime(SystemStateSubStateStandbyTime.Disabled);
                    if (!joysticksEnabledBeforeDisplayingWindow)
                    {
                        // Only joysticks that Load enabled are switched off.
                        Tester.EnableJoysticks(false, false);
                    }
                    // Puts back the speeds that Load captured before it changed them.
                    Tester.AssignProperJoystickSpeeds(previousJoystickSpeeds);
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            });
        }

        public ENFiducialLocatorResult GetLocatorresult()
        {
            // Read after the window has closed; returns Cancel, Confirm or ConfirmVerify.
            return _result;
        }
    }
}
