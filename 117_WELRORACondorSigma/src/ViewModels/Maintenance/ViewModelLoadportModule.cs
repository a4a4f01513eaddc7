/*
 * Maintenance view model for the loadport, driving the loadport service from UI commands.
 * InitializeLoadportModule builds a Loadport that carries a system-safe wizard view, creates a
 * cancellation source whose token is handed to the service, and then creates the commands. Load
 * and move commands run one service call on a thread-pool task, using the token of whatever source
 * CancellationTokenSource holds at that time, or none if it has been cleared. The duration test
 * repeats a load and unload cycle until its own source is cancelled. Send turns dot-separated
 * strings into protocol messages.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.Helper;
using WELRORA.CondorSigma.Views;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.Loadport_OHT_AGV.ServiceUI;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.LoadportProtocol;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public partial class ViewModelLoadportModule
        : ViewModelModuleBase
    {
        #region Fields

        /// <summary>
        /// Set only by InitializeLoadportModule, which every command depends on.
        /// </summary>
        private ILoadportOHTAGVServiceUI _loadportOHTAGVServiceUI;
        private LoadportServiceSettings _loadportSettings;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Prevents a second duration test loop from starting while one runs. It is set and cleared
        /// only in StartDurationTest.
        /// </summary>
        private bool _durationTestRunning;

        #endregion

        #region Properties

        public Loadport Loadport { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when a different instance is assigned; writes to the backing
        /// field skip it.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                return _cancellationTokenSource;
            }

            set
            {
                if ( !ReferenceEquals( _cancellationTokenSource, value))
                {
                    _cancellationTokenSource = value;
                    RaisePropertyChanged( "CancellationTokenSource" );
                }
            }
        }

        public ICommand CancelStressTestCommand { get; private set; }

        public ICommand LoadToDecenterCommand { get; private set; }

        public ICommand LoadToLeadframeLoaderCommand { get; private set; }

        public ICommand MoveToLoadCommand { get; private set; }

        public ICommand SendCommand { get; private set; }

        public ICommand StartDurationTestCommand { get; private set; }

        public ICommand StartStressTestCommand { get; private set; }

        public ICommand UnloadFromDecenterCommand { get; private set; }

        public ICommand UnloadFromLeadframeLoaderCommand { get; private set; }

        public ICommand ResetSafetyAndContinueCommand { get; private set; }

        #endregion

        #region Initialization

        public void InitCommands()
        {
            // Each command is named "ViewModelLoadportModule.<method>" through nameof.
            var moduleName = nameof( ViewModelLoadportModule );

            CancelStressTestCommand = new RelayCommand( CancelStressTest, $"{moduleName}.{nameof (CancelStressTest)}", true );
            LoadToDecenterCommand = new RelayCommand( LoadToDecenter, $"{moduleName}.{nameof (LoadToDecenter)}", true );
            LoadToLeadframeLoaderCommand = new RelayCommand( LoadToLeadframeLoader, $"{moduleName}.{nameof (LoadToLeadframeLoader)}", true );
            MoveToLoadCommand = new RelayCommand( MoveToLoad, $"{moduleName}.{nameof (MoveToLoad)}", true );
            SendCommand = new DelegateCommand( Send(), $"{moduleName}.{nameof (Send)}", true );
            StartDurationTestCommand = new RelayCommand( StartDurationTest, $"{moduleName}.{nameof (StartDurationTest)}", true );
            StartStressTestCommand = new RelayCommand( StartDurationTest, $"{moduleName}.{nameof (StartDurationTest)}", true );
            UnloadFromDecenterCommand = new RelayCommand( UnloadFromDecenter, $"{moduleName}.{nameof (UnloadFromDecenter)}", true );
            UnloadFromLeadframeLoaderCommand = new RelayCommand( UnloadFromLeadframeLoader, $"{moduleName}.{nameof (UnloadFromLeadframeLoader)}", true );
            ResetSafetyAndContinueCommand = new RelayCommand( ResetSafetyAndContinue, $"{moduleName}.{nameof (ResetSafetyAndContinue)}", true );
        }

        /// <summary>
        /// The cancellation source is created before the service is initialized because its token
        /// is passed in. InitCommands runs last.
        /// </summary>
        public virtual void InitializeLoadportModule(
            ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUI,
            ILoadportOHTAGVServiceUI loadportOHTAGVServiceUI,
            ISystemStateManager systemStateManager,
            ViewModelSystemSafeWizard viewModelSystemSafeWizard,
            LoadportServiceSettings loadportConfigModel,
            GenericContainerBuilder sigmaMainContainer,
            IUserRightsEvaluator userRightsEvaluator)
        {
            Loadport = new Loadport
            {
                systemSafeWizardView = new ViewSystemSafeWizard
                {
                    DataContext = viewModelSystemSafeWizard
                }
            };
            CancellationTokenSource = new CancellationTokenSource();
            UserRightsEvaluator = userRightsEvaluator;
            _loadportSettings = loadportConfigModel;
            _loadportOHTAGVServiceUI = loadportOHTAGVServiceUI;
            _loadportOHTAGVServiceUI.InitializeLoadportOHTAGVServiceUI(
                secsGemUsingFablinkServiceUI,
                systemStateManager,
                sigmaMainContainer,
                Loadport,
                _loadportSettings,
                _cancellationTokenSource.Token
                );
            InitCommands();
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Cancels, disposes and clears the shared source. Commands that run afterwards use no
        /// cancellation token until a duration test creates a new source.
        /// </summary>
        protected virtual async void CancelStressTest()
        {
            // The work runs on a task created with LongRunning, and the null assignment raises
            // PropertyChanged from that task's thread.
            await Task.Factory.StartNew(
                () =>
                {
                    if ( CancellationTokenSource != null)
                    {
                        CancellationTokenSource.Cancel();
                        CancellationTokenSource.Dispose();
                        CancellationTokenSource = null;
                    }
                },
                CancellationToken.None,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default
                ).ConfigureAwait (false);
        }

        protected virtual async void LoadToDecenter()
        {
            // The property is read when the task runs. After CancelStressTest has cleared it, the
            // call gets CancellationToken.None.
            await Task.Run( () => _loadportOHTAGVServiceUI.LoadToDecenter( CancellationTokenSource?.Token ?? CancellationToken.None ) ).ConfigureAwait (false);
        }

        protected virtual async void LoadToLeadframeLoader()
        {
            await Task.Run( () => _loadportOHTAGVServiceUI.LoadToLeadframeLoader( CancellationTokenSource?.Token ?? CancellationToken.None ) ).ConfigureAwait (false);
        }

        protected virtual async void MoveToLoad()
        {
            // The wait limit comes from settings, and cancellation follows the same current-source
            // rule as the load commands.
            await Task.Run( () => _loadportOHTAGVServiceUI.WaitMoveMagazineToLoadReady( _loadportSettings.MaxWaitTimeMoveToLoad,
                                                                                        CancellationTokenSource?.Token ?? CancellationToken.None ) )
                      .ConfigureAwait (false);
        }

        /// <summary>
        /// "a.b" maps to MkMessage(a, b), and "a.b.c" maps to MkMessage(a, b, c). "a.b.c.d" passes
        /// d as a Boolean that is true only when d is exactly "1", so "a.b.c.1" gives true and
        /// "a.b.c.true" gives false.
        /// </summary>
        protected virtual Action<object> Send()
        {
            return x =>
            {
                if ( x is String command)
                {
                    // A dot inside a value splits it into an extra token and changes which case is
                    // chosen.
                    var tokens = command.Split( '.' );

                    switch (tokens.Length)
                    {
                        case 2:
                            _loadportOHTAGVServiceUI.Send( JSONFormatter.MkMessage( tokens[0], tokens[1] ) );
                            break;

                        case 3:
                            _loadportOHTAGVServiceUI.Send( JSONFormatter.MkMessage( tokens[0], tokens[1], tokens[2] ) );
                            break;

                        case 4:
                            _loadportOHTAGVServiceUI.Send( JSONFormatter.MkMessage( tokens[0], tokens[1], tokens[2], tokens[3] == "1" ) );
                            break;

                        default:
                            // Any other token count, such as a single word, throws inside the
                            // command's execute delegate. A non-string parameter is ignored
                            // without an error.
                            throw new ArgumentException( $"command = '{command}'" );
                    }
                }
            };
        }
        
        /// <summary>
        /// Runs only while no duration test runs. It replaces the source, so CancelStressTest stops
        /// the test; the source created at initialization, which the service holds, is not cancelled.
        /// </summary>
        protected virtual async void StartDurationTest()
        {
            if ( _durationTestRunning)
            {
                return;
            }

            _durationTestRunning = true;
            _cancellationTokenSource = new CancellationTokenSource();
            // The token is captured once, so the loop keeps watching this source even if the
            // property is later replaced or cleared.
            var cancellationToken = CancellationTokenSource.Token;

            try
            {
            await Task.Run(
                () =>
                {
                    // One cycle waits for the magazine at the leadframe loader, loads, waits for
                    // unload, unloads, then waits for load readiness twice. The explicit checks
                    // stop the cycle before Unload and before the last wait.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        _loadportOHTAGVServiceUI.WaitMoveMagazineToLeadframeLoaderReady( 2, cancellationToken );
                        _loadportOHTAGVServiceUI.Load( cancellationToken );
                        _loadportOHTAGVServiceUI.WaitMoveMagazineToUnloadReady( 2, cancellationToken );
                        cancellationToken.ThrowIfCancellationRequested();
                        _loadportOHTAGVServiceUI.Unload( cancellationToken );

                        _loadportOHTAGVServiceUI.WaitMoveMagazineToLoadReady( 2, cancellationToken );
                        cancellationToken.ThrowIfCancellationRequested();
                        _loadportOHTAGVServiceUI.WaitMoveMagazineToLoadReady( 2, cancellationToken );
                    }
                }).ConfigureAwait (false);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs after a normal end, after cancellation and after any other exception, so a
                // later command can start a new test.
                _durationTestRunning = false;
            }
        }

        protected virtual async void UnloadFromDecenter()
        {
            // The two unload commands pass no token, so CancelStressTest has no effect on them.
            await Task.Run( () => _loadportOHTAGVServiceUI.UnloadFromDecenter() ).ConfigureAwait (false);
        }

        protected virtual async void UnloadFromLeadframeLoader()
        {
            await Task.Run( () => _loadportOHTAGVServiceUI.UnloadFromLeadframeLoader() ).ConfigureAwait (false);
        }

        protected virtual void ResetSafetyAndContinue()
        {
            // Runs synchronously on the calling thread, with no Task.Run wrapper.
            _loadportOHTAGVServiceUI.ResetSafetyAndContinue();
        }

        #endregion

        #region ViewModelModuleBase Properties

        /// <summary>
        /// The template is given by its key name as a string.
        /// </summary>
        public override String ModuleName { get; set; } = "Loadport module";
        public override Object ModuleTemplate { get; } = "ViewLoadportModuleTemplate";

        #endregion
    }
}
