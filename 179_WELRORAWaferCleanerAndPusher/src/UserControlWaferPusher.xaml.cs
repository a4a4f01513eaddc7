/*
 * Manual control panel for the two pushers of a WaferPusher, which is also its DataContext for
 * XAML bindings. Each of the four buttons logs the operator action, then runs the matching 12 inch
 * or 08 inch move with down true or false on a worker thread. Failures are passed to
 * Utils.HandleException.
 */
using System;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.WaferCleanerAndPusher
{
    public partial class UserControlWaferPusher : UserControlNotifyPropertyChanged
    {
        readonly WaferPusher waferPusher;
        IUserRightsEvaluator _userRightsEvaluator;
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            private set { if (_userRightsEvaluator != value) { _userRightsEvaluator = value; OnPropertyChanged("UserRightsEvaluator"); } }
        }

        public UserControlWaferPusher()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calls this() first so the controls exist before DataContext is assigned.
        /// </summary>
        public UserControlWaferPusher(WaferPusher waferPusher, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            this.waferPusher = waferPusher;
            UserRightsEvaluator = userRightsEvaluator;
            DataContext = waferPusher;
        }

        private async void btnPusherMoveDown_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnPusherMoveDown_Click");
            // A pusher move waits up to 60 s in auto mode or 10 s otherwise, so it runs off the UI
            // thread. The async void handler catches everything itself because no caller can
            // observe its exceptions.
            try { await System.Threading.Tasks.Task.Run(() => waferPusher.MovePusher12InchDown(down: true)); }
            catch (Exception ex) { Utils.HandleException(ex); }
        }

        private async void btnPusherMoveUp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnPusherMoveUp_Click");
            // down: false requests the up position of the same 12 inch pusher.
            try { await System.Threading.Tasks.Task.Run(() => waferPusher.MovePusher12InchDown(down: false)); }
            catch (Exception ex) { Utils.HandleException(ex); }
        }

        private async void btnPusher08InchMoveDown_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnPusher08InchMoveDown_Click");
            // Same pattern for the 08 inch pusher, which has its own sensors and output pin.
            try { await System.Threading.Tasks.Task.Run(() => waferPusher.MovePusher08InchDown(down: true)); }
            catch (Exception ex) { Utils.HandleException(ex); }
        }

        private async void btnPusher08InchMoveUp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnPusher08InchMoveUp_Click");
            try { await System.Threading.Tasks.Task.Run(() => waferPusher.MovePusher08InchDown(down: false)); }
            catch (Exception ex) { Utils.HandleException(ex); }
        }
    }
}
