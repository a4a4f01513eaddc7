/*
 * Gives operators buttons that run wafer-loader actions on a CoreCondorSigma instance away from
 * the UI thread. Each click handler logs the operator action and starts a background task. That
 * task logs its start and calls into the core object. The handler awaits the task, so an exception
 * thrown inside it reaches Utils.HandleException in that handler's catch. The core object comes
 * from the second constructor, which also makes it the data context; the parameterless constructor
 * leaves CoreCondorSigma unset, and the handlers expect it to be set.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged.Utils;

using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlWaferLoaderRelatedTesterControls.xaml
    /// </summary>
    public partial class UserControlWaferLoaderRelatedTesterControls : UserControlNotifyPropertyChanged
    {
        #region Public Properties

        private CoreCondorSigma _coreCondorSigma;
        public CoreCondorSigma CoreCondorSigma
        {
            get { return _coreCondorSigma; }
            set
            {
                // Skips the assignment and the PropertyChanged notification when the same instance
                // is set again.
                if (_coreCondorSigma != value)
                {
                    _coreCondorSigma = value;
                    OnPropertyChanged("CoreCondorSigma");
                }
            }
        }

        /// <summary>
        /// Passed to MovePusherDown by the push test and logged with it; stays 12 until a caller or
        /// binding sets it.
        /// </summary>
        private int _waferSize = 12;
        public int WaferSize
        {
            get { return _waferSize; }
            set
            {
                if (_waferSize != value)
                {
                    _waferSize = value;
                    OnPropertyChanged("WaferSize");
                }
            }
        }
        
        public bool IsDebug => false;

        #endregion Public Properties

        #region Constructors

        public UserControlWaferLoaderRelatedTesterControls()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the core object is
        /// assigned.
        /// </summary>
        public UserControlWaferLoaderRelatedTesterControls(CoreCondorSigma coreCondorSigma)
            : this()
        {
            CoreCondorSigma = coreCondorSigma;
            // Bindings in the XAML resolve against the core object rather than against this
            // control's own properties.
            this.DataContext = coreCondorSigma;

            // Refreshes the special-position state, the same call the push handler makes after
            // moving so that AtPosition is current.
            coreCondorSigma.EvaluateSpecialPositions();
        }

        #endregion Constructors

        #region Event Handler Methods

        private async void btnGotoWaferLoaderUnloadPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // LongRunning with the default scheduler keeps the machine move off the UI thread;
                // awaiting the task brings any exception from the lambda back to the catch below.
                await Task.Factory.StartNew(() =>
                {
                    var functionName = nameof(btnGotoWaferLoaderUnloadPosition_Click);
                    Utils45.LogStartBackgroundTask(functionName: functionName);

                    CoreCondorSigma.WrapAroundJoyStick(() =>
                    {
                        //wafer unloader and wafer loader stage to robot unload position
                        CoreCondorSigma.GotoRobotUnloadPosition();
                    });
                },
                    CancellationToken.None,
                    TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Exceptions from the background work end here instead of escaping the async void
                // handler.
                Utils.HandleException(exception, false);
            }
        }

        private async void btnTestCleanWaferTableProcess_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var functionName = nameof(btnTestCleanWaferTableProcess_Click);
                    Utils45.LogStartBackgroundTask(functionName: functionName);

                    // Runs without WrapAroundJoyStick, unlike the unload and push handlers.
                    CoreCondorSigma.CleanWaferOrWaferTable();
                },
                    CancellationToken.None,
                    TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        private async void btnTestPushWaferProcess_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var functionName = nameof(btnTestPushWaferProcess_Click);
                    Utils45.LogStartBackgroundTask(functionName: functionName);

                    CoreCondorSigma.WrapAroundJoyStick(() =>
                    {
                        Utils45.LogFunctionCall($"{nameof(WaferSize)}: {WaferSize}", functionName);

                        Utils.ReportProgress("Pushing wafer");

                        //we need to move to push wafer position first!
                        var push_WaferPosition = CoreCondorSigma.SpecialPositionWaferPush;
                        // The push needs the stage at the push position first, so it moves there
                        // at maximum speed.
                        CoreCondorSigma.GotoPositionMaxSpeed(push_WaferPosition.Position);
                        // Re-evaluated after the move so AtPosition reflects where the stage now
                        // is; without it the check below would read the state from before the
                        // move.
                        CoreCondorSigma.EvaluateSpecialPositions();

                        // When the stage did not arrive, the push is refused with an exception
                        // that the outer catch reports, and the pusher is never lowered.
                        if (!push_WaferPosition.AtPosition)
                            throw new Exception("Wafer loader stage not in position for pusher");

                        try
                        {
                            // Pusher travel depends on WaferSize, which is 12 unless it has been
                            // changed.
                            CoreCondorSigma.WaferPusher.MovePusherDown(WaferSize);

                            //if wafer table exists - we likely need to hold
                            if (CoreCondorSigma.WaferTable != null)
                                CoreCondorSigma.WaferTable.HoldWaferToWorkholder(true, true, default(CancellationToken));

                        }
                        finally
                        {
                            // In finally so the pushers go back up even when the move down or the
                            // hold throws.
                            CoreCondorSigma.WaferPusher.MovePushersUp();
                        }

                        Utils.ReportProgress("Pushing wafer ready");
                    });
                },
                    CancellationToken.None,
                    TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning,
                    TaskScheduler.Default).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }
        private async void btnUpdateInputs_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Uses Task.Run with default options rather than a LongRunning task, for a single
                // input refresh.
                await Task.Run(() =>
                {
                    var functionName = nameof(btnUpdateInputs_Click);
                    Utils45.LogStartBackgroundTask(functionName: functionName);

                    // Only reads inputs; no position move, so no WrapAroundJoyStick wrapper.
                    CoreCondorSigma.UpdateInputs();

                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        #endregion Event Handler Methods
    }
}
