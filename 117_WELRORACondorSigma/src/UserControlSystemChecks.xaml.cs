/*
 * Creates a SystemChecks instance and makes it the data context, so the view binds to
 * IsLargeAddressAware. The checks then run on a thread-pool task, so the constructor returns
 * without waiting for them. Any exception from the checks is handled on that background thread
 * rather than in the constructor.
 */
using System;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows;
using WELRORA.Wpf.ControlLibrary;
using System.Threading.Tasks;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSystemChecks.xaml
    /// </summary>
    public partial class UserControlSystemChecks : UserControlNotifyPropertyChanged
    {
        public UserControlSystemChecks()
        {
            InitializeComponent();
            this.SystemChecks = new SystemChecks();
            this.DataContext = this.SystemChecks;
            Task.Run(() => {
                Utils45.LogStartBackgroundTask();
                try
                {
                    // IsLargeAddressAware is set, and PropertyChanged raised, on the background
                    // thread rather than the UI thread.
                    SystemChecks.PerformSystemChecks();
                } catch(Exception ex) { Utils.HandleException(ex, false);}
            });
        }

        private SystemChecks _systemChecks;
        public SystemChecks SystemChecks
        {
            get { return _systemChecks; }
            set
            {
                if (_systemChecks != value)
                {
                    _systemChecks = value;
                    OnPropertyChanged();
                }
            }
        }

    }
}
