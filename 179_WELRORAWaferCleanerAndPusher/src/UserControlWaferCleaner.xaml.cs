/*
 * Manual control panel for the wafer table cleaner. Its XAML binds to the WaferCleaner set as
 * DataContext. The buttons log the operator action, run the blocking move on a worker thread and
 * pass any failure to the shared exception handler.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.WaferCleanerAndPusher
{
    public partial class UserControlWaferCleaner : UserControlNotifyPropertyChanged
    {
        readonly WaferCleaner waferTableCleaner;
        IUserRightsEvaluator _userRightsEvaluator;
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            private set { if (_userRightsEvaluator != value) { _userRightsEvaluator = value; OnPropertyChanged("UserRightsEvaluator"); } }
        }

        public UserControlWaferCleaner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has built the controls
        /// before DataContext is set.
        /// </summary>
        public UserControlWaferCleaner(WaferCleaner waferCleaner, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            waferTableCleaner = waferCleaner;
            UserRightsEvaluator = userRightsEvaluator;
            DataContext = waferCleaner;
        }

        private async void btnCleanerMoveDown_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnCleanerMoveDown_Click");
            // MoveCleanerDown blocks for up to 10 s while polling sensors, so Task.Run keeps the
            // UI thread responsive. Timeout or both-sensors exceptions come back through await.
            try { await Task.Run(() => waferTableCleaner.MoveCleanerDown(down: true)); }
            catch (Exception ex) { Utils.HandleException(ex); }
        }

        private async void btnCleanerMoveUp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnCleanerMoveUp_Click");
            // down: false writes false to the cleaner output, which is the up move.
            try { await Task.Run(() => waferTableCleaner.MoveCleanerDown(down: false)); }
            catch (Exception ex) { Utils.HandleException(ex); }
        }
    }
}
