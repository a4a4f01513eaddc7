using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;


namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable, IUserRightsEvaluator, IMefCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, IKnownModuleEPTStatus, IWindowWithRemoteControlIndication, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// One shared instance for the whole process; being static, every window and control reads
        /// the same authorisation state.
        /// </summary>
        public static readonly SoftwareUserInterfaceAuthorisations SoftwareAuthorisations = new SoftwareUserInterfaceAuthorisations();

                
#if false // Repeat of ReconnectDatabaseAndResetApplication in MainWindow.TesterDatabaseAndUserRights.cs, which is the one built.
        void  ReconnectDatabaseAndResetApplication()
        {
            Utils45.LogStartBackgroundTask(this);
            try
            {
                // Placeholders are reset before the title, overview and database buttons are
                // refreshed; any failure in these steps goes to the exception handler, and later
                // steps are skipped.
                ResetPlaceholders();
                SetTitle();
                RefreshOverView();
                SetDatabaseButtons();
                placeHolderSoftwareSettings.BringIntoView();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
#endif

        void InitializeAuthorizationForTester()
        {
            InitializeAuthorization(Tester.SerialNumber);
        }
        
        public async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The tester is set up once, when the window is shown: its please-wait window is owned
            // by this one.
            Loaded -= MainWindow_Loaded;
            ExecuteContinueOnException(SetupTester);

            // The checks run on a thread-pool thread so the window can finish loading; because the
            // method is async void, an exception thrown here is not returned to the caller.
            await Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask("PerformSystemChecks","MainWindow_Loaded");
                SystemChecks checks = new SystemChecks();
                checks.PerformSystemChecks();
            });
        }

        #endregion
    }
}
