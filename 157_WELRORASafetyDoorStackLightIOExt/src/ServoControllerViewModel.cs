/*
 * Backs the servo controller view. The operator-entered work-area and position values are passed
 * to ServoController, and homing and absolute moves run on a background task so the view stays
 * responsive. A single CancellationTokenSource field also marks a motion in progress: it is
 * created when homing or a move starts and cleared when it ends. The CanExecute checks of every
 * command except ControllerOff require that field to be null. Each handler logs the operator
 * action and routes any exception, including timeouts and cancellations from the background work,
 * to Utils.HandleException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaTek.Base;


namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public class ServoControllerViewModel
    {
        /// <summary>
        /// Non-null only between the start and the end of a homing run or an absolute move.
        /// </summary>
        private CancellationTokenSource cancellationTokenSourceMoving = null;
        #region public
        public ServoController ServoController { get; private set; }

        /// <summary>
        /// The work-area limits and Position are in the controller's internal units and are handed
        /// to ServoController without conversion.
        /// </summary>
        public Int32 WorkAreaMin { get; set; }

        public Int32 WorkAreaMax { get; set; }

        public Int32 Position { get; set; }

        public ICommand StartHomingCommand { get; private set; }

        public ICommand ControllerOnCommand { get; private set; }

        public ICommand ControllerOffCommand { get; private set; }

        public ICommand SetWorkAreaCommand { get; private set; }

        public ICommand GotoAbsPositionCommand { get; private set; }
        #endregion

        #region constructors
        public ServoControllerViewModel(in ServoController servoController)
        {
            this.ServoController = servoController;
            StartHomingCommand = new RelayCommand(
                StartHoming_Click,
                () => cancellationTokenSourceMoving == null);
            ControllerOnCommand = new RelayCommand(
                ControllerOn_Click,
                () => cancellationTokenSourceMoving == null);
            // Always enabled, so the controller can be switched off even while a move or a homing
            // run is in progress.
            ControllerOffCommand = new RelayCommand(
                ControllerOff_Click,
                () => true);
            SetWorkAreaCommand = new RelayCommand(
                SetWorkArea_Click,
                () => cancellationTokenSourceMoving == null);
            GotoAbsPositionCommand = new RelayCommand(
                GotoAbsPosition_Click,
                () => cancellationTokenSourceMoving == null);
        }
        #endregion
        #region events
        private async void StartHoming_Click()
        {
            Utils45.OperatorLogSend(this, nameof(StartHoming_Click));
            try
            {
                cancellationTokenSourceMoving = new CancellationTokenSource();

                // The long, blocking homing sequence runs on a thread-pool task; awaiting it
                // brings any exception back into this try block.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this);
                    ServoController.StartHoming(cancellationTokenSourceMoving.Token);
                }, cancellationTokenSourceMoving.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // After ConfigureAwait(false), this cleanup may run on a background thread. It
                // disposes the source and clears the field, which lets the guarded commands run
                // again.
                cancellationTokenSourceMoving?.Dispose();
                cancellationTokenSourceMoving = null;
            }
        }
        private void ControllerOn_Click()
        {
            Utils45.OperatorLogSend(this, nameof(ControllerOn_Click));
            try
            {
                ServoController.ControllerOn();
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }
        private void ControllerOff_Click()
        {
            Utils45.OperatorLogSend(this, nameof(ControllerOff_Click));
            try
            {
                ServoController.ControllerOff();
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }
        private void SetWorkArea_Click()
        {
            Utils45.OperatorLogSend(this, nameof(SetWorkArea_Click));
            try
            {
                ServoController.SetWorkArea(WorkAreaMin, WorkAreaMax);
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }
        }

        private async void GotoAbsPosition_Click()
        {
            Utils45.OperatorLogSend(this, nameof(GotoAbsPosition_Click));
            try
            {
                cancellationTokenSourceMoving = new CancellationTokenSource();

                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this);
                    // Position is read inside the task when the task starts, not at the moment the
                    // button was clicked.
                    ServoController.GotoAbsPosition(Position, cancellationTokenSourceMoving.Token);
                }, cancellationTokenSourceMoving.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                cancellationTokenSourceMoving?.Dispose();
                cancellationTokenSourceMoving = null;
            }
        }

        #endregion
    }
}
