/*
 * Drives and displays the handshake signals of a mock inline machine for a maintenance view. It
 * covers the upline machine's board-available and Sigma-ready flags, the Sigma's own ready,
 * board-available and failed-board-available flags, and the downline machine's ready, has-board
 * and has-failed-board flags. Commands only write to the service. The bool properties change only
 * when the service raises the matching change event and a handler re-reads the value, so a command
 * updates the view indirectly, through that event. Initialize must run first, because it sets the
 * service field, attaches the handlers and builds the commands.
 */
using System;
using System.Windows.Input;
using WELRORA.CondorSigma.Helper;
using WELRORA.Mock.SmemaSimpleInlineMachine.ServiceUI;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelMockSmemaModule : ViewModelModuleBase
    {
        /// <summary>
        /// Set in Initialize; the handlers and commands dereference it without a null check.
        /// </summary>
        private IMockSmemaSimpleInlineMachineServiceUi _mockSmema;

        public ICommand ClearBoardAvailableCommand { get; private set; }
        public ICommand SetBoardAvailableCommand { get; private set; }
        public ICommand ClearSigmaReadyCommand { get; private set; }
        public ICommand SetSigmaReadyCommand { get; private set; }
        public ICommand ClearSigmaHasBoardAvailableCommand { get; private set; }
        public ICommand SetSigmaHasBoardAvailableCommand { get; private set; }
        public ICommand SetSigmaHasBoardAvailablePlusArmTimerCommand { get; private set; }
        public ICommand ClearSigmaHasFailedBoardAvailableCommand { get; private set; }
        public ICommand SetSigmaHasFailedBoardAvailableCommand { get; private set; }
        public ICommand SetSigmaHasFailedBoardAvailablePlusArmTimerCommand { get; private set; }
        public ICommand ClearDownlineMachineReadyCommand { get; private set; }
        public ICommand DownlineMachineReadyCommand { get; private set; }

        /// <summary>
        /// This property, like the others backed by GetProperty, stays false until its change event
        /// first fires, because Initialize does not read the current values from the service.
        /// </summary>
        public bool UplineMachineHasBoardAvailable
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public bool UplineMachineSigmaIsReady
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public bool SigmaReady
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public bool SigmaHasBoardAvailable
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public bool SigmaHasFailedBoardAvailable
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public bool DownlineMachineIsReady
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// The downline has-board and has-failed-board flags have no commands in this class; they
        /// are only displayed.
        /// </summary>
        public bool DownlineMachineHasBoardAvailable
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public bool DownlineMachineHasFailedBoardAvailable
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public override string ModuleName { get; set; } = "Mock Smema Inline Machine";
        public override object ModuleTemplate { get; } = "ViewMockSmemaModuleTemplate";

        public void Initialize(
            IMockSmemaSimpleInlineMachineServiceUi mockSmema,
            IUserRightsEvaluator userRightsEvaluator)
        {
            _mockSmema = mockSmema;
            UserRightsEvaluator = userRightsEvaluator;
            // Each handler is removed before it is added, so a repeated Initialize leaves one
            // registration per event, provided the service's remove call tolerates a handler that
            // is not attached. Upline and downline handlers attach to those sub-objects, and the
            // Sigma's three handlers attach to the service itself.
            _mockSmema.UplineMachine.RemoveOnBoardAvailableChangedHandler(OnBoardAvailableChanged);
            _mockSmema.UplineMachine.AddOnBoardAvailableChangedHandler(OnBoardAvailableChanged);
            _mockSmema.UplineMachine.RemoveOnSigmaReadyChangedHandler(OnUplineMachineSigmaReadyChanged);
            _mockSmema.UplineMachine.AddOnSigmaReadyChangedHandler(OnUplineMachineSigmaReadyChanged);
            _mockSmema.RemoveOnSigmaIsReadyChangedHandler(OnSigmaIsReadyChanged);
            _mockSmema.AddOnSigmaIsReadyChangedHandler(OnSigmaIsReadyChanged);
            _mockSmema.RemoveOnSigmaHasBoardAvailableChangedHandler(OnSigmaHasBoardAvailableChanged);
            _mockSmema.AddOnSigmaHasBoardAvailableChangedHandler(OnSigmaHasBoardAvailableChanged);
            _mockSmema.RemoveOnSigmaHasFailedBoardAvailableChangedHandler(OnSigmaHasFailedBoardAvailableChanged);
            _mockSmema.AddOnSigmaHasFailedBoardAvailableChangedHandler(OnSigmaHasFailedBoardAvailableChanged);
            _mockSmema.DownlineMachine.RemoveOnMachineIsReadyChangedHandler(OnDownlineMachineReadyChanged);
            _mockSmema.DownlineMachine.AddOnMachineIsReadyChangedHandler(OnDownlineMachineReadyChanged);
            _mockSmema.DownlineMachine.RemoveOnHasBoardAvailableChangedHandler(OnDownlineMachineHasBoardChanged);
            _mockSmema.DownlineMachine.AddOnHasBoardAvailableChangedHandler(OnDownlineMachineHasBoardChanged);
            _mockSmema.DownlineMachine.RemoveOnHasFailedBoardAvailableChangedHandler(OnDownlineMachineHasFailedBoardChanged);
            _mockSmema.DownlineMachine.AddOnHasFailedBoardAvailableChangedHandler(OnDownlineMachineHasFailedBoardChanged);
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            // Each command wraps a parameterless method that writes one fixed value; no
            // can-execute condition is passed here.
            ClearBoardAvailableCommand = new RelayCommand(ClearBoardAvailable);
            SetBoardAvailableCommand = new RelayCommand(SetBoardAvailable);
            ClearSigmaReadyCommand = new RelayCommand(ClearSigmaReady);
            SetSigmaReadyCommand = new RelayCommand(SetSigmaReady);
            ClearSigmaHasBoardAvailableCommand = new RelayCommand(ClearSigmaHasBoardAvailable);
            SetSigmaHasBoardAvailableCommand = new RelayCommand(SetSigmaHasBoardAvailable);
            SetSigmaHasBoardAvailablePlusArmTimerCommand = new RelayCommand(SetSigmaHasBoardAvailablePlusArmTimer);
            ClearSigmaHasFailedBoardAvailableCommand = new RelayCommand(ClearSigmaHasFailedBoardAvailable);
            SetSigmaHasFailedBoardAvailableCommand = new RelayCommand(SetSigmaHasFailedBoardAvailable);
            SetSigmaHasFailedBoardAvailablePlusArmTimerCommand = new RelayCommand(SetSigmaHasFailedBoardAvailablePlusArmTimer);
            ClearDownlineMachineReadyCommand = new RelayCommand(ClearDownlineMachineReady);
            // DownlineMachineReadyCommand has no Set prefix in its name, but it writes true to the
            // downline ready flag.
            DownlineMachineReadyCommand = new RelayCommand(SetDownlineMachineReady);
        }

        /// <summary>
        /// The handlers ignore sender and event arguments and query the service, so the property
        /// takes the service's value at the moment the handler runs, not a value carried by the
        /// event.
        /// </summary>
        private void OnBoardAvailableChanged(object sender, EventArgs e)
        {
            UplineMachineHasBoardAvailable = _mockSmema.UplineMachine.IsBoardAvailable();
        }

        private void OnUplineMachineSigmaReadyChanged(object sender, EventArgs e)
        {
            UplineMachineSigmaIsReady = _mockSmema.UplineMachine.IsSigmaReady();
        }

        /// <summary>
        /// The Sigma's own flags are read as service properties, whereas upline and downline flags
        /// are read through method calls on the sub-objects.
        /// </summary>
        private void OnSigmaIsReadyChanged(object sender, EventArgs e)
        {
            SigmaReady = _mockSmema.SigmaIsReady;
        }

        private void OnSigmaHasBoardAvailableChanged(object sender, EventArgs e)
        {
            SigmaHasBoardAvailable = _mockSmema.SigmaHasBoardAvailable;
        }

        private void OnSigmaHasFailedBoardAvailableChanged(object sender, EventArgs e)
        {
            SigmaHasFailedBoardAvailable = _mockSmema.SigmaHasFailedBoardAvailable;
        }

        private void OnDownlineMachineReadyChanged(object sender, EventArgs e)
        {
            DownlineMachineIsReady = _mockSmema.DownlineMachine.IsReady();
        }

        private void OnDownlineMachineHasBoardChanged(object sender, EventArgs e)
        {
            DownlineMachineHasBoardAvailable = _mockSmema.DownlineMachine.HasBoardAvailable();
        }

        private void OnDownlineMachineHasFailedBoardChanged(object sender, EventArgs e)
        {
            DownlineMachineHasFailedBoardAvailable = _mockSmema.DownlineMachine.HasFailedBoardAvailable();
        }

        /// <summary>
        /// Writes false to the upline board-available flag; UplineMachineHasBoardAvailable follows
        /// only if the service then raises its change event.
        /// </summary>
        private void ClearBoardAvailable()
        {
            _mockSmema.UplineMachine.SetBoardAvailable(false);
        }

        private void SetBoardAvailable()
        {
            _mockSmema.UplineMachine.SetBoardAvailable(true);
        }

        /// <summary>
        /// Writes the Sigma ready signal to the service; SigmaReady is refreshed by
        /// OnSigmaIsReadyChanged, not here.
        /// </summary>
        private void ClearSigmaReady()
        {
            _mockSmema.SetSigmaIsReady(false);
        }

        private void SetSigmaReady()
        {
            _mockSmema.SetSigmaIsReady(true);
        }

        /// <summary>
        /// Clears the Sigma's board-available signal, the counterpart of SetSigmaHasBoardAvailable,
        /// which writes true.
        /// </summary>
        private void ClearSigmaHasBoardAvailable()
        {
            _mockSmema.SetSigmaHasBoardAvailable(false);
        }

        private void SetSigmaHasBoardAvailable()
        {
            _mockSmema.SetSigmaHasBoardAvailable(true);
        }

        private void SetSigmaHasBoardAvailablePlusArmTimer()
        {
            _mockSmema.SetSigmaHasBoardAvailable(true);
        }

        /// <summary>
        /// Clears the failed-board signal, which the service tracks separately from the plain
        /// board-available signal.
        /// </summary>
        private void ClearSigmaHasFailedBoardAvailable()
        {
            _mockSmema.SetSigmaHasFailedBoardAvailable(false);
        }

        private void SetSigmaHasFailedBoardAvailable()
        {
            _mockSmema.SetSigmaHasFailedBoardAvailable(true);
        }

        private void SetSigmaHasFailedBoardAvailablePlusArmTimer()
        {
            _mockSmema.SetSigmaHasFailedBoardAvailable(true);
        }

        /// <summary>
        /// Writes the downline ready flag; DownlineMachineIsReady updates through
        /// OnDownlineMachineReadyChanged.
        /// </summary>
        private void ClearDownlineMachineReady()
        {
            _mockSmema.DownlineMachine.SetIsReady(false);
        }

        private void SetDownlineMachineReady()
        {
            _mockSmema.DownlineMachine.SetIsReady(true);
        }
    }
}
