/*
 * Shows the machine's pending errors in a window that is hidden instead of closed, so the same
 * instance can be shown again. The second constructor binds the caller's error collection and logs
 * the newest error. It also moves the system state to an alarm sub-state on a background task.
 * Each close attempt saves the window placement, moves the state to a starting sub-state and
 * cancels the close. Acknowledge removes one error and mark-all clears them, both working directly
 * on the shared collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.BaseClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowMessages.xaml
    /// </summary>
    public partial class WindowMessages : Window
    {
        /// <summary>
        /// Holds the same collection instance the caller passed in, so removals made here are seen
        /// by the caller as well.
        /// </summary>
        public ObservableCollection<BaseError> Errors { get; set; }

        /// <summary>
        /// May be null; both state changes use the null-conditional call and are skipped in that
        /// case.
        /// </summary>
        ISystemStateManager systemStateManager;

        public WindowMessages()
        {
            InitializeComponent();

            // Hooked in the base constructor, so every instance is hidden instead of closed,
            // including ones built through the second constructor.
            this.Closing += WindowMessages_Closing;


        }

        public WindowMessages(ObservableCollection<BaseError> errors, ISystemStateManager systemStateManager)
            : this()
        {
            // The last element is taken as the newest error. The collection must hold at least one
            // entry, because an empty one gives index -1 and throws.
            String description = errors[errors.Count - 1].ErrorString;
            Utils45.OperatorLogSend(this, "with lastError: '" + description + "'");
            this.DataContext = this;
            Errors = errors;
            this.systemStateManager = systemStateManager;
#pragma warning disable 4014
            // Not awaited (warning 4014 is suppressed), so the window opens without waiting for
            // the state change. Exceptions inside the task are handled there and never reach the
            // caller.
            System.Threading.Tasks.Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Set SystemState", ".ctor");
                try
                {
                    systemStateManager?.SetSystemStateUnscheduledDownTime(SystemStateSubStateUnscheduledDownTime.MachineChangesToAlarmState);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, showMessage: false);
                }
            });

#pragma warning restore 4014
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            //		Restore the previously saved window placement, if any.
            Utils.RestoreWindowPlacement(this, CondorSigma.Properties.Settings.Default.WindowPlacementMessagesWindow);
        }

        // Außerdem muß die Sichtbarkeit des Fensters gesteuert werden, wenn es "closed"-wird:
        // Jedesmal, wenn es vom Benutzer geschlossen wird, soll es eigentlich nur unsichtbar gemacht werden, 
        // nur bei Programmende soll es wirklich geschlossen werden: "Close" ruft dann aber auch wieder den Handler auf,
        // der den CancelEvent wieder auf true setzen will, so daß das Close aber niemals wirksam werden kann. 
        private void WindowMessages_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Placement is saved on every close attempt, even though the close is cancelled below,
            // so the position survives program end. OnSourceInitialized reads it back.
            CondorSigma.Properties.Settings.Default.WindowPlacementMessagesWindow = Utils.SerializeWindowPlacement(this);
            CondorSigma.Properties.Settings.Default.Save();

#pragma warning disable 4014
            System.Threading.Tasks.Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Set SystemState", "WindowMessages_Closing");
                try
                {
                    // Reverses the alarm sub-state that the constructor set, once the window is
                    // dismissed.
                    systemStateManager?.SetSystemStateUnscheduledDownTime(SystemStateSubStateUnscheduledDownTime.MachineStarting);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, showMessage: false);
                }
            });
#pragma warning restore 4014
            this.Visibility = Visibility.Hidden;
            // Cancelling here means any Close, including the one from btnClose_Click, only hides
            // the window.
            e.Cancel = true;
        }

        private void btnMessageAcknowledge_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnMessageAcknowledge_Click");
            try
            {
                // The button sits inside an error's row, so its DataContext is that error; any
                // other DataContext is ignored.
                BaseError selectedError = ((Button)sender).DataContext as BaseError;
                if (selectedError != null)
                {
                    Errors.Remove(selectedError);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, showMessage: false);
            }
        }

        private void btnMarkAllRead_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnMarkAllRead_Click");
            try
            {
                // Clearing the bound ObservableCollection also empties the list on screen.
                this.Errors.Clear();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, showMessage: false);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnClose_Click");
            try
            {
                this.Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, showMessage: false);
            }
        }
    }
}
