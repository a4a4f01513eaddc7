/*
 * A WPF control whose rows are named stage positions, each with buttons to show its details,
 * overwrite its coordinates with the current stage position, or move the stage there. Each handler
 * finds its NamedSpecialPosition through the clicked button's DataContext and gets the move
 * interface from the SimpleMoveApi dependency property. Stage calls run on a background task that
 * the handler awaits. Any exception, including one thrown inside that task, reaches
 * Utils.HandleException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged.Utils;
namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlNamedPositions.xaml
    /// </summary>
    public partial class UserControlNamedPositions : UserControl
    {
        /// <summary>
        /// Defaults to null and must be set before Update or Go is clicked; otherwise the
        /// background task throws and the handler reports the exception.
        /// </summary>
        public static readonly DependencyProperty SimpleMoveApiProperty =
            DependencyProperty.Register("SimpleMoveApi", typeof(ISimpleMoveApi), typeof(UserControlNamedPositions),
            new FrameworkPropertyMetadata(null));
        public ISimpleMoveApi SimpleMoveApi
        {
            get { return (ISimpleMoveApi)GetValue(SimpleMoveApiProperty); }
            set { SetValue(SimpleMoveApiProperty, value); }
        }


        public static readonly DependencyProperty NamedPositionsProperty =
            DependencyProperty.Register("NamedPositions", typeof(List<NamedSpecialPosition>), typeof(UserControlNamedPositions),
            new FrameworkPropertyMetadata(null));
        public List<NamedSpecialPosition> NamedPositions
        {
            get { return (List<NamedSpecialPosition>)GetValue(NamedPositionsProperty); }
            set { SetValue(NamedPositionsProperty, value); }
        }

        public UserControlNamedPositions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the position's details in a modal window titled with its name. ShowDialog blocks
        /// until that window closes.
        /// </summary>
        private void btnSpecialPositionEditDetails_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSpecialPositionEditDetails_Click");
            try
            {
                // The casts use as, so a sender or DataContext of another type gives null, and the
                // next dereference throws into the catch below.
                Button button = sender as Button;
                NamedSpecialPosition namedSpecialPosition = button.DataContext as NamedSpecialPosition;
                PositionWithEnabledAxes position = namedSpecialPosition.Position;

                Utils.GetSimpleWindowClose(namedSpecialPosition.Name, new UserControlPositionWithEnabledAxes { DataContext = position }, Window.GetWindow(this), true).ShowDialog();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        /// <summary>
        /// Because an async void handler has no caller to observe errors, the try/catch is the only
        /// place exceptions are handled. Awaiting the task rethrows anything thrown in the
        /// background.
        /// </summary>
        private async void btnSpecialPositionUpdate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSpecialPositionUpdate_Click");
            try
            {
                Button button = sender as Button;
                NamedSpecialPosition namedSpecialPosition = button.DataContext as NamedSpecialPosition;

                PositionWithEnabledAxes positionToUpdate = namedSpecialPosition.Position;

                // Read on the UI thread, because GetValue on a DependencyObject is tied to its
                // dispatcher thread and cannot be called from inside the task.
                var imove = this.SimpleMoveApi;

                await Task.Factory.StartNew
                    (
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, "GetPosition", "btnSpecialPositionUpdate_Click");
                        // Only axes flagged by Move* are overwritten; the other coordinates keep
                        // their stored values. The stored ApplyConcentricityCorrection flag is
                        // passed through to GetPosition.
                        Position currentPosition = imove.GetPosition(false, positionToUpdate.ApplyConcentricityCorrection);

                        if (positionToUpdate.MoveX)
                            positionToUpdate.x = currentPosition.x;

                        if (positionToUpdate.MoveY)
                            positionToUpdate.y = currentPosition.y;

                        if (positionToUpdate.MoveZ)
                            positionToUpdate.z = currentPosition.z;

                        if (positionToUpdate.MoveP)
                            positionToUpdate.p = currentPosition.p;
                    }
                    ,
                    System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default
                    );

            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private async void btnSpecialPositionGo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSpecialPositionGo_Click");
            try
            {
                Button button = sender as Button;
                var namedSpecialPosition = button.DataContext as NamedSpecialPosition;

                Utils.ReportProgress(string.Format("Moving to {0} position", namedSpecialPosition.Name));

                var imove = this.SimpleMoveApi;
                await Task.Factory.StartNew
                    (
                    () =>
                    {
                        Utils45.LogStartBackgroundTask(this, "GotoPositionMaxSpeed", "btnSpecialPositionGo_Click");

                        // The move runs inside WrapAroundJoyStick, and EvaluateSpecialPositions is
                        // called only after the move returns.
                        imove.WrapAroundJoyStick(() => imove.GotoPositionMaxSpeed(namedSpecialPosition.Position),
                            true, true, false);
                        imove.EvaluateSpecialPositions();
                    }
                    ,
                    System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default
                    );

                // Reported only when the move finished without an exception; on failure the catch
                // runs instead.
                Utils.ReportProgress(string.Format("At {0} position", namedSpecialPosition.Name));

            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
