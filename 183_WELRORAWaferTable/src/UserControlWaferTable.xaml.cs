/*
 * A WPF control that lets an operator drive a wafer table's lifting pins and vacuum holders
 * through the WaferTable passed to its constructor, which is also the binding source. Each handler
 * logs the operator action, calls the table and sends any exception to Utils.HandleException. Pin
 * up and down run on a long-running background task, while the vacuum toggles run on the UI thread
 * and invert the current vacuum value. The duration test repeats pin cycles inside a modal wait
 * window until its cancellation source is signalled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.WaferTable
{
    public partial class UserControlWaferTable : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only by the constructor that takes a WaferTable; every handler uses it.
        /// </summary>
        private WaferTable waferTable;
        /// <summary>
        /// Never reset, so the cycle numbers keep counting across repeated test runs on the same
        /// control. It is incremented on the test's background action.
        /// </summary>
        private int durationTestCounter;
        /// <summary>
        /// The setter raises PropertyChanged only when the reference actually changes.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return _userRightsEvaluator;
            }
            private set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged(nameof(UserRightsEvaluator));
                }
            }
        }
        private IUserRightsEvaluator _userRightsEvaluator;

        /// <summary>
        /// Has no change notification and is read at the top of every test cycle, so a change
        /// during a running test applies from the next cycle.
        /// </summary>
        public bool WaferPinsDurationTestApplyVacuum
        { get; set; }

        public UserControlWaferTable()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the fields and
        /// DataContext are set.
        /// </summary>
        public UserControlWaferTable(WaferTable waferTable) : this()
        {
            this.waferTable = waferTable;
            // We allow adjustment of the wafer lifting pins only for WELRORA users
            this.UserRightsEvaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluatorWELRORAUser(null);
            // XAML bindings without an explicit source resolve against the wafer table, not this
            // control.
            this.DataContext = waferTable;
        }
        private async void btnWaferPinsUp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnWaferPinsUp_Click));
            try
            {
                // The handler is async void, so this try/catch is the only place an exception
                // thrown inside the task can be caught. The await rethrows it here.
                // ConfigureAwait(false) means any code after the await would not run on the UI
                // thread.
                await System.Threading.Tasks.Task.Factory.StartNew(
                () =>
                {
                    Utils45.LogStartBackgroundTask("Eject wafer pins", nameof(btnWaferPinsUp_Click));
                    waferTable.EjectWaferPins(true, true, false, false, CancellationToken.None);
                },
                CancellationToken.None,
                TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);

            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }
        private async void btnWaferPinsDown_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnWaferPinsDown_Click));
            try
            {
                await System.Threading.Tasks.Task.Factory.StartNew(
                () =>
                {
                    Utils45.LogStartBackgroundTask("Retract wafer pins", nameof(btnWaferPinsDown_Click));
                    // Only the first argument differs from the pins-up call.
                    waferTable.EjectWaferPins(false, true, false, false, CancellationToken.None);
                },
                CancellationToken.None,
                TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }
        private void cbVacuumWorkHolder12InchWafer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(cbVacuumWorkHolder12InchWafer_Click));
            try
            {
                // Passes the negation of the current 12-inch chuck vacuum value. If the value is
                // true, the call gets false.
                waferTable.Hold12InchWaferToWorkholder(!waferTable.VacuumChuck12Inch.Value);

            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }
        private void cbVacuumWaferPin_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(cbVacuumWaferPin_Click));
            try
            {
                // Same inversion as the 12-inch toggle, applied to the lifting-pin vacuum, with
                // the token set to None.
                waferTable.HoldWaferToPins(!waferTable.VacuumWaferLiftingPins.Value, false, CancellationToken.None);

            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }
        private void btnWaferPinsDurationTest_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnWaferPinsDurationTest_Click));
            const String title = "Performing duration test wafer lifting pins";
            try
            {
                // The token source is also handed to the wait dialog. It is disposed when this
                // block ends.
                using (CancellationTokenSource signalCancelDurationTest = new CancellationTokenSource())
                {
                    CancellationToken cancellationToken = signalCancelDurationTest.Token;
                    var dlg = new WindowModalPleaseWait(
                        Window.GetWindow(this),
                        title,
                        signalCancelDurationTest,
                        null,
                        null
                    );

                    dlg.doAction(
                        new System.Action(
                            () =>
                            {
                                Utils45.LogStartBackgroundTask(this, title, nameof(btnWaferPinsDurationTest_Click));
                                try
                                {
                                    // Cancellation is tested here and after each hardware call
                                    // below. A request made in mid-cycle makes
                                    // ThrowIfCancellationRequested throw
                                    // OperationCanceledException into the inner catch.
                                    while(!cancellationToken.IsCancellationRequested)
                                    {
                                        // The prefix increment shows the updated value, so the
                                        // first cycle of a fresh control reports 1.
                                        Utils.ReportProgress($"Lifting pins for the {++durationTestCounter}th time");
                                        // With vacuum, a cycle calls, in order: hold to pins true,
                                        // hold to workholder false, pins up, pins down, hold to
                                        // workholder true, hold to pins false. Both vacuum states
                                        // end each cycle where they started.
                                        if (WaferPinsDurationTestApplyVacuum)
                                        {
                                            waferTable.HoldWaferToPins(true, true, cancellationToken);
                                            cancellationToken.ThrowIfCancellationRequested();
                                            waferTable.HoldWaferToWorkholder(false, true, cancellationToken);
                                            cancellationToken.ThrowIfCancellationRequested();
                                            waferTable.EjectWaferPins(true, true, false, true, cancellationToken);
                                            cancellationToken.ThrowIfCancellationRequested();
                                            waferTable.EjectWaferPins(false, true, false, true, cancellationToken);
                                            cancellationToken.ThrowIfCancellationRequested();
                                            waferTable.HoldWaferToWorkholder(true, true, cancellationToken);
                                            cancellationToken.ThrowIfCancellationRequested();
                                            waferTable.HoldWaferToPins(false, true, cancellationToken);
                                            cancellationToken.ThrowIfCancellationRequested();
                                        }
                                        else
                                        {
                                            waferTable.EjectWaferPins(true, true, false, true, cancellationToken);
                                            cancellationToken.ThrowIfCancellationRequested();
                                            waferTable.EjectWaferPins(false, true, false, true, cancellationToken);
                                            cancellationToken.ThrowIfCancellationRequested();
                                        }
                                    }
                                    // Both holds are called with false once the loop exits.
                                    waferTable.HoldWaferToWorkholder(false, true, cancellationToken);
                                    waferTable.HoldWaferToPins(false, true, cancellationToken);
                                }
                                catch (Exception exc)
                                {
                                    // Exceptions from the background action, cancellation
                                    // included, are reported here and do not reach the outer
                                    // catch. The outer catch covers creating the dialog and
                                    // calling doAction.
                                    Utils.HandleException(exc);
                                }
                            }
                         )
                    );
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }

    }
}
