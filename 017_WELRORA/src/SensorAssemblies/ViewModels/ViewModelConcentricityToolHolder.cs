/*
 * View model for a wizard window whose steps are switched on and off by four bool flags, and whose
 * buttons close the window or turn the tester's rotational axis to 0, 90, 180 or 270 degrees. The
 * constructor stores the tester and then builds every command. Each rotate command runs
 * asynchronously. It casts the tester to IPerformActionAroundJoystick and performs an absolute
 * rotational move inside PerformAction, with no cancellation token. The step flags are meant to be
 * driven from outside.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WELRORA.CondorSigmaSensor;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.TesterInterface;
using WELRORA.SensorAssemblies.Views;
using System.Windows.Ink;
using System.Windows.Media.Media3D;
using WELRORA.FrontEnd;
using WELRORA.Wpf.ControlLibrary;


namespace WELRORA.SensorAssemblies.ViewModels
{
    /// <summary>
    ///  Wizard for Puck and Tool Holder Concentricity Measurement
    /// </summary>
    public class ViewModelConcentricityToolHolder : ViewModelBase
    {
        /// <summary>
        /// Only the info step is enabled when the view model is created. The other three flags
        /// start false.
        /// </summary>
        private bool _enableInfo = true;
        private bool _enableStep1;
        private bool _enableStep2;
        private bool _enableVerification;

        public bool EnableInfo
        {
            get { return _enableInfo; }
            set
            {
                // Notifies only when the value really changes, so setting the same value twice
                // raises one PropertyChanged event. The other three flags follow the same pattern.
                if (_enableInfo != value)
                {
                    _enableInfo = value;
                    OnPropertyChanged("EnableInfo");
                }
            }
        }

        public bool EnableStep1
        {
            get { return _enableStep1; }
            set
            {
                if (_enableStep1 != value)
                {
                    _enableStep1 = value;
                    OnPropertyChanged("EnableStep1");
                }
            }
        }

        public bool EnableStep2
        {
            get { return _enableStep2; }
            set
            {
                if (_enableStep2 != value)
                {
                    _enableStep2 = value;
                    OnPropertyChanged("EnableStep2");
                }
            }
        }

        public bool EnableVerification
        {
            get { return _enableVerification; }
            set
            {
                if (_enableVerification != value)
                {
                    _enableVerification = value;
                    OnPropertyChanged("EnableVerification");
                }
            }
        }

        /// <summary>
        /// Set once in the constructor. Each rotate method casts it to
        /// IPerformActionAroundJoystick, so a tester that does not implement that interface throws
        /// InvalidCastException when a rotate command runs.
        /// </summary>
        public ITester Tester { get; private set; }
        public ICommand CommandConfirm { get; private set; }
        public ICommand CommandRotate0 { get; private set; }
        public ICommand CommandRotate180 { get; private set; }
        public ICommand CommandRotate90 { get; private set; }
        public ICommand CommandRotate270 { get; private set; }

        public ViewModelConcentricityToolHolder(ITester tester)
        {
            Tester = tester;
            // Builds the commands in the constructor so that the command properties are set before
            // a view binds to them.
            InitCommands();
        }

        public override void InitCommands()
        {
            // Prefix for each command's label. For example, the 90-degree command is labelled
            // "ViewModelConcentricityToolHolder.Rotate90".
            var className = "ViewModelConcentricityToolHolder";
            // Confirm() is called here to produce the action. The command later passes its
            // parameter to that action.
            this.CommandConfirm = new DelegateCommand(this.Confirm(), className + ".Confirm");
            this.CommandRotate0 = new AsyncRelayCommand(this.Rotate0, className + ".Rotate0");
            this.CommandRotate90 = new AsyncRelayCommand(this.Rotate90, className + ".Rotate90");
            this.CommandRotate180 = new AsyncRelayCommand(this.Rotate180, className + ".Rotate180");
            this.CommandRotate270 = new AsyncRelayCommand(this.Rotate270, className + ".Rotate270");

        }

        /// <summary>
        /// Returns an action that closes the Window passed as the command parameter. Null or any
        /// non-Window parameter is ignored.
        /// </summary>
        private Action<object> Confirm()
        {
            return x =>
            {
                Window w = x as Window;
                if (w == null) return;
                w.Close();
            };
        }

        /// <summary>
        /// Moves the rotational axis to absolute 0 inside PerformAction. CancellationToken.None
        /// means this call offers no way to stop the move.
        /// </summary>
        private void Rotate0()
        {
            ((IPerformActionAroundJoystick)Tester).PerformAction(() =>
            {
                Tester.RotationalAxisMoveAbsolute(0);
            }, System.Threading.CancellationToken.None
            );
        }

        /// <summary>
        /// Same as Rotate0 but with the target 90. Rotate180 and Rotate270 differ only in the
        /// angle.
        /// </summary>
        private void Rotate90()
        {
            ((IPerformActionAroundJoystick)Tester).PerformAction(() =>
            {
                Tester.RotationalAxisMoveAbsolute(90);
            }, System.Threading.CancellationToken.None
                );
        }

        private void Rotate180()
        {
            ((IPerformActionAroundJoystick)Tester).PerformAction(() =>
            {
                Tester.RotationalAxisMoveAbsolute(180);
            }, System.Threading.CancellationToken.None
                );
        }

        private void Rotate270()
        {
            ((IPerformActionAroundJoystick)Tester).PerformAction(() =>
            {
                Tester.RotationalAxisMoveAbsolute(270);
            }, System.Threading.CancellationToken.None
                );
        }
    }
}
