/*
 * Exposes one servo axis to a WPF view as editable values and six commands that call into
 * ServoController. The constructor reads the axis limits and homing margin from the controller. It
 * converts raw PLC position values to SI units by dividing by axisSIUnitsToInternalPositionUnits,
 * and copies the other homing settings as they are. Each command handler logs the operator action,
 * then makes a single ServoController call using the current property values. Any exception goes
 * to Utils.HandleException rather than escaping the command. Every command except AxisOff is
 * enabled only while cancellationTokenSource is null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public class ServoControllerViewModel : ObservableObject
    {
        readonly SigmaTekBase sigmaTek;
        readonly LMCAxis lmcAxis;
        readonly CancellationTokenSource cancellationTokenSource;

        public ServoController ServoController { get; private set; }

        /// <summary>
        /// Work area limits in SI units, read by SetWorkArea_Click at click time; these
        /// auto-properties raise no change notification.
        /// </summary>
        public double WorkAreaMin { get; set; }

        public double WorkAreaMax { get; set; }

        /// <summary>
        /// Target and speed used by GotoAbsPosition_Click; Speed defaults to 1/1000, that is 0.001
        /// m/s.
        /// </summary>
        public double Position { get; set; }

        public double Speed { get; set; } = 1.0/1000.0;   // m/s

        public double HomePositionOffset { get; set; }

        public double DefaultHomePositionMargin { get; set; }

        /// <summary>
        /// Derived from RefFirstMove at construction, unlike DefaultHomePositionMargin and
        /// HomePositionOffset, which are copied without unit conversion.
        /// </summary>
        public double HomePositionMargin { get; set; }

        public string DistanceUnit => this.ServoController.DistanceUnit;
        public string SpeedUnit => this.ServoController.SpeedUnit;

        public ICommand StartHomingCommand { get; private set; }
        public ICommand ClearAlarmsCommand { get; private set; }
        public ICommand StartAxisCommand { get; private set; }
        public ICommand AxisOffCommand { get; private set; }
        public ICommand SetWorkAreaCommand { get; private set; }
        public ICommand GotoAbsPositionCommand { get; private set; }

        #region ctor
        public ServoControllerViewModel(in SigmaTekBase sigmaTek, in ServoController servoController, in LMCAxis lmcAxis)
        {
            this.sigmaTek = sigmaTek;
            this.ServoController = servoController;
            this.lmcAxis = lmcAxis;
            // Converts raw limits to SI units: with a factor of 1000, a raw SwMinPosWorkarea of
            // 2500 gives a WorkAreaMin of 2.5.
            WorkAreaMin = servoController.SwMinPosWorkarea.Value / this.ServoController.axisSIUnitsToInternalPositionUnits;
            WorkAreaMax = servoController.SwMaxPosWorkarea.Value / this.ServoController.axisSIUnitsToInternalPositionUnits;
            DefaultHomePositionMargin = servoController.DefaultHomePositionMargin;
            HomePositionOffset= servoController.HomePositionOffset;
            HomePositionMargin = servoController.RefFirstMove.Value / this.ServoController.axisSIUnitsToInternalPositionUnits;
            
            // The CanExecute predicates make every command except AxisOff depend on
            // cancellationTokenSource being null, while AxisOff's predicate always returns true.
            StartHomingCommand = new RelayCommand(StartHoming_Click, () =>  (cancellationTokenSource == null));
            ClearAlarmsCommand = new RelayCommand(ClearAlarms_Click, () =>  (cancellationTokenSource == null));
            StartAxisCommand = new RelayCommand(StartAxis_Click, () =>  (cancellationTokenSource == null));
            AxisOffCommand = new RelayCommand(AxisOff_Click, () =>  true);
            SetWorkAreaCommand = new RelayCommand(SetWorkArea_Click, () =>  (cancellationTokenSource == null));
            GotoAbsPositionCommand = new RelayCommand(GotoAbsPosition_Click, () => (cancellationTokenSource == null));
            
        }
        #endregion

        /// <summary>
        /// Each handler follows the same pattern: operator log first, then the controller call,
        /// with any exception reported instead of rethrown.
        /// </summary>
        void StartHoming_Click()
        {
            Utils45.OperatorLogSend(this, nameof(StartHoming_Click));
            try
            {
                ServoController.StartHoming();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        void ClearAlarms_Click()
        {
            Utils45.OperatorLogSend(this, nameof(ClearAlarms_Click));
            try
            {
                ServoController.ClearAlarms();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        void StartAxis_Click()
        {
            Utils45.OperatorLogSend(this, nameof(StartAxis_Click));
            try
            {
                ServoController.AxisOn();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        void AxisOff_Click()
        {
            Utils45.OperatorLogSend(this, nameof(AxisOff_Click));
            try
            {
                ServoController.AxisOff();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        void SetWorkArea_Click()
        {
            Utils45.OperatorLogSend(this, nameof(SetWorkArea_Click));
            try
            {
                // Passes WorkAreaMin and WorkAreaMax exactly as the view last set them, already in
                // SI units, back to the controller.
                ServoController.SetWorkArea(WorkAreaMin, WorkAreaMax);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        void GotoAbsPosition_Click()
        {
            Utils45.OperatorLogSend(this, nameof(GotoAbsPosition_Click));

            try
            {
                // Moves to Position at Speed as they stand at click time, for example the default
                // 0.001 m/s unless the view changed it.
                ServoController.GotoAbsPosition(Position, Speed);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

    }
}
