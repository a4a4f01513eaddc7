/*
 * Provides the manual-control panel for a WaferPusher. Each of the four button handlers logs the
 * operator action, runs one blocking move of the 12" or 8" pusher on a thread-pool task, and
 * passes any failure to the shared exception handler. The XAML binds against the WaferPusher set
 * as DataContext, and only the constructor taking a WaferPusher sets both that binding source and
 * the instance the handlers act on.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

// ReSharper disable once CheckNamespace
namespace WELRORA.WaferPusher
{
    /// <summary>
    /// Interaction logic for UserControlWaferPusher.xaml
    /// </summary>
    public partial class UserControlWaferPusher : UserControlNotifyPropertyChanged
    {
        #region Public properties

        private WaferPusher _waferPusher;

        public WaferPusher WaferPusher
        {
            get { return _waferPusher; }
            private set
            {
                if (_waferPusher != value)
                {
                    _waferPusher = value;
                    OnPropertyChanged("WaferPusher");
                }
            }
        }

        private IUserRightsEvaluator _userRightsEvaluator;

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            private set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }

        #endregion

        public UserControlWaferPusher()
        {
            // Both constructors go through here; the parameterless one leaves WaferPusher,
            // UserRightsEvaluator and DataContext unset.
            InitializeComponent();
        }

        public UserControlWaferPusher(WaferPusher waferPusher)
            : this()
        {
            WaferPusher = waferPusher;
            // The rights evaluator is built here from a factory on UserRightsEvaluatorSimple
            // rather than being passed in by the caller.
            UserRightsEvaluator = UserRightsEvaluatorSimple.Create_UserRightsEvaluatorWELRORAUser();
            // Bindings in the XAML resolve against the pusher itself, not against this control.
            DataContext = waferPusher;
        }

        private async void btnPusherMoveDown_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The move writes an output and then polls a sensor for up to 10 seconds, so it
                // runs on the thread pool to keep the UI thread responsive. With
                // ConfigureAwait(false) the catch below may run on a thread-pool thread rather
                // than the UI thread.
                await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask();
                        WaferPusher.MovePusher12InchDown(true);
                    }
                ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Catching here keeps a failure, such as a WaferPusherException timeout, from
                // escaping the async void handler, where it would otherwise be rethrown on the UI
                // synchronization context.
                Utils.HandleException(ex, false);
            }
        }

        private async void btnPusherMoveUp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask();
                        // Passing false drives the 12" pusher up to its home position, the same
                        // call that MovePushersUp makes.
                        WaferPusher.MovePusher12InchDown(false);
                    }
                ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnPusher08InchMoveDown_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask();
                        WaferPusher.MovePusher08InchDown(true);
                    }
                ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnPusher08InchMoveUp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask();
                        // False returns the 8" pusher to its up position. Both 8" handlers call
                        // the move directly, without the HasMultiplePushers check that
                        // MovePusherDown applies, so they throw if the 8" output has not been
                        // assigned.
                        WaferPusher.MovePusher08InchDown(false);
                    }
                ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
