/*
 * Shows and edits the setup of a connected tester. The tester supplies its own picture, axis and
 * special-position views, and the repository supplies a settings record matched by serial number.
 * The parameterized constructor requires a connected tester and wires buttons that refresh or move
 * to the RMU rotation height; the move runs on a background task through the tester's
 * PerformAction. Loading subscribes to user changes and fills the view only when the parent tab is
 * selected. Unloading unsubscribes and saves pending repository changes, and Save stores the
 * tester configuration after confirmation.
 */
using System.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.SigmaInterfaces;
using System.Threading.Tasks;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MoveApi;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlTesterSetup.xaml
    /// </summary>
    public partial class UserControlTesterSetup : UserControl
    {
        private ITester _tester;
        private MachineParameters machineParameters;
        private ITesterRepository repository;

        /// <summary>
        /// Registered with a null default; the second constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty UserRightsEvaluatorProperty =
            DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlTesterSetup),
                    new FrameworkPropertyMetadata(null));

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
            set { SetValue(UserRightsEvaluatorProperty, value); }
        }

        /// <summary>
        /// On this path _tester stays null, so LoadTesterSetup and the save button do nothing.
        /// </summary>
        public UserControlTesterSetup()
        {
            InitializeComponent();
            var context = Context.GetInstance();
            machineParameters = (MachineParameters)context.MachineParameters;
            repository = context.TesterRepository;
        }

        public UserControlTesterSetup(ITester tester, IUserRightsEvaluator userRightsEvaluator) : this()
        {
            // A null or disconnected tester is rejected before any field is assigned or any button
            // is wired.
            if(tester == null || !tester.IsConnected)
            {   throw new NoTesterConnectedException();
            }
            _tester = tester;
            UserRightsEvaluator = userRightsEvaluator;

            btnRefreshRMURotationPosition.Click += (s, e) => {
                Utils45.OperatorLogSend(this, "btnRefreshRMURotationPosition.Click");
                try
                {
                    // Runs synchronously on the UI thread, unlike the move handler below.
                    tester.UpdateRmuRotationHeightToCurrent();
                } catch(Exception ex) {Utils.HandleException(ex, false);}
            };

            btnGotoRMURotationPosition.Click += async (s, e) => {
                Utils45.OperatorLogSend(this, "btnGotoRMURotationPosition.Click");
                try
                {
                    // The move runs on a thread-pool task so the UI stays responsive.
                    // ConfigureAwait(false) means nothing after the await is resumed on the UI
                    // thread.
                    await Task.Run(() => {
                        Utils45.LogStartBackgroundTask("Moving to RMU rotation z-height");
                        Utils.ReportProgress("Moving to RMU rotation z-height");
                        _tester.PerformAction(() => {
                            // Only Z is enabled, so the move goes to the stored RMU rotation
                            // height without moving X, Y or P. CancellationToken.None means this
                            // call cannot cancel the move.
                            var pos = new PositionWithEnabledAxes
                                { z = tester.AbsPositionRmuRotationZ, MoveX = false, MoveY = false, MoveZ = true, MoveP = false };
                            _tester.GotoPositionMaxSpeed(pos);
                        }, CancellationToken.None);
                    }).ConfigureAwait(false);
                }
                catch (Exception ex) {Utils.HandleException(ex, false);}
            };
        }
        private void UserControlTesterSetup_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Utils.IsParentTabItemSelected(Parent))
                {//User changed events are only valid if the tab is selected. Otherwise, the currently visible data will be wrong after loading
                    machineParameters.UserChanged += MachineParameters_UserChanged;
                    LoadTesterSetup();
                }
            } catch(Exception ex) { Utils.HandleException(ex, false); }
        }

        private void MachineParameters_UserChanged(object sender, UserChangedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            // The reload is queued through QueueInvoke rather than run inside the event handler,
            // and it carries its own exception handling because it runs later.
            this.QueueInvoke(()=> { try
            {
                LoadTesterSetup();
            } catch (Exception ex) { Utils.HandleException(ex, false); }});
        }

        private void LoadTesterSetup()
        {
            if (null != _tester)
            {
                this.DataContext = _tester;
                borderTesterPicture.Child = _tester.GetUIElementTesterPicture();
                borderTesterAxis.Child = _tester.GetUIElementTesterAxisSettings();
                borderSpecialPositions.Child = _tester.GetUIElementTesterSpecialPositions();

                var testerSetting = repository.TryGetTesterSettingFromSerialNr(_tester.SerialNumber);
                // When no setting matches the serial number, groupTesterSettings.DataContext is
                // left unchanged.
                if(testerSetting != null) {groupTesterSettings.DataContext = testerSetting;}
            }
        }

        private void UserControlTesterSetup_UnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unsubscribing stops user changes from reloading the view after it is left.
                // SavePendingChanges then flushes outstanding repository changes.
                machineParameters.UserChanged -= MachineParameters_UserChanged;
                repository.SavePendingChanges();
            } catch (Exception ex) { Utils.HandleException(ex, false); }
        }

        /// <summary>
        /// The confirmation defaults to No. Because the await is inside the try, exceptions from
        /// the background StoreConfiguration reach the catch in this async void handler.
        /// </summary>
        private async void buttonSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonSaveSettings_Click");
            if (null != _tester)
            {
                try
                {
                    if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), WELRORA.CondorSigma.Resources.Tester_configuration_settings_will_be_stored_Do_you_want_to_continue,
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        await Task.Run(() => {
                            Utils45.LogStartBackgroundTask();
                            _tester.StoreConfiguration();
                        }).ConfigureAwait(false);
                    }
                }
                catch(Exception ex) { Utils.HandleException(ex, false); }
            }
        }
    }
}
