/*
 * A maintenance view model for an auto-adjustable leadframe workholder: it mirrors the
 * workholder's digital IO into bindable flags and forwards operator commands to the workholder
 * service. Initialize must run first. It stores the collaborators, creates the shared cancellation
 * source, subscribes to IO changes and builds the commands. Each hardware action passes the token
 * of the current shared source, so Cancel aborts running actions and then supplies a fresh source
 * for later ones. Strip adjustment runs on a worker thread and scales the entered dimensions by
 * 1/1000 before handing them on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.Helper;
using WELRORA.MoveApi;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelAutoAdjustableWorkholder : ViewModelModuleBase
    {
        /// <summary>
        /// Shared by every hardware command and replaced in Cancel, so commands read this field
        /// when they run and always get the current token rather than one captured earlier.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public ICommand SaveConfigurationCommand { get; private set; }
        public ICommand ClampCommand { get; private set; }
        public ICommand UnclampCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand OpenPositionCylinderCommand { get; private set; }
        public ICommand ClosePositionCylinderCommand { get; private set; }
        public ICommand MoveXCylinderOutCommand { get; private set; }
        public ICommand MoveXCylinderInCommand { get; private set; }
        public ICommand FoilHomeCylinderOnCommand { get; private set; }
        public ICommand FoilHomeCylinderOffCommand { get; private set; }
        public ICommand VacuumFoilOnCommand { get; private set; }
        public ICommand VacuumFoilOffCommand { get; private set; }
        public ICommand VacuumStripOnCommand { get; private set; }
        public ICommand VacuumStripOffCommand { get; private set; }
        public ICommand AdjustingCylinderUpCommand { get; private set; }
        public ICommand AdjustingCylinderDownCommand { get; private set; }
        public ICommand AdjustToStripSizeCommand { get; private set; }

        public IWorkholderForLeadframesAutoAdjustableServiceUi Workholder { get; private set; }
        public ISimpleMoveApi SimpleMoveApi { get; private set; }
        /// <summary>
        /// Plain auto-properties without change notification; AdjustToStripSize divides them by
        /// 1000, so a width of 70 is passed on as 0.07.
        /// </summary>
        public double StripWidth { get; set; }
        public double StripLength { get; set; }

        public List<NamedSpecialPosition> NamedSpecialPositions
        {
            get => GetProperty<List<NamedSpecialPosition>>();
            set
            {
                 SetProperty(value);
           }
        }

        public AutoAdjustableWorkholderSettings Settings
        {
            get => GetProperty<AutoAdjustableWorkholderSettings>();
            set => SetProperty(value);
        }

        public bool IsGripperOpen { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsXCylinderOut { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsPositionCylinderOpen { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsLeadframeDetected { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsMaskAdjustingPosOk { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsAdjustingCylinderUp { get => GetProperty<bool>(); set => SetProperty(value); }
        public bool IsAdjustingCylinderDown { get => GetProperty<bool>(); set => SetProperty(value); }

        /// <summary>
        /// Manual control is granted only when the rights evaluator reports the operator role; the
        /// evaluator is assigned in Initialize.
        /// </summary>
        public override bool IsManualControlAllowed { get => UserRightsEvaluator.IsOperator; }

        /// <summary>
        /// The order matters: Workholder must be assigned before the IO handler is attached to it,
        /// and the command properties stay null until InitCommands runs at the end.
        /// </summary>
        public void Initialize(ISimpleMoveApi simpleMoveApi,
            IWorkholderForLeadframesAutoAdjustableServiceUi workholder,
            AutoAdjustableWorkholderSettings settings,
            IUserRightsEvaluator userRightsEvaluator)
        {
            Workholder = workholder;
            SimpleMoveApi = simpleMoveApi;
            Settings = settings;
            UserRightsEvaluator = userRightsEvaluator;
            _cancellationTokenSource = new CancellationTokenSource();

            Workholder.AddOnIoChangedHandler(OnIoChanged);
            InitCommands();
        }

        /// <summary>
        /// Sender and event arguments are ignored; a fresh IO snapshot is read and each flag copied
        /// from it. The flags therefore keep their default false until the first IO change event
        /// arrives.
        /// </summary>
        private void OnIoChanged(object sender, EventArgs e)
        {
            var io = Workholder.GetDigitalIo();
            IsGripperOpen = io.GripperOpen;
            IsLeadframeDetected = io.LeadframeDetected;
            IsAdjustingCylinderDown = io.AdjustingCylinderDown;
            IsAdjustingCylinderUp = io.AdjustingCylinderUp;
            IsMaskAdjustingPosOk = io.MaskAdjustingPosOK;
            IsPositionCylinderOpen = io.PositionCylinderOpen;
            IsXCylinderOut = io.XCylinderOut;
        }

        /// <summary>
        /// All actions are synchronous relay commands except strip adjustment, which uses the async
        /// command so the awaited task drives its execution.
        /// </summary>
        public void InitCommands()
        {
            SaveConfigurationCommand = new RelayCommand(SaveConfiguration);
            ClampCommand = new RelayCommand(Clamp);
            UnclampCommand = new RelayCommand(Unclamp);
            OpenPositionCylinderCommand = new RelayCommand(OpenPositionCylinder);
            ClosePositionCylinderCommand = new RelayCommand(ClosePositionCylinder);
            MoveXCylinderOutCommand = new RelayCommand(MoveXCylinderOut);
            MoveXCylinderInCommand = new RelayCommand(MoveXCylinderIn);
            FoilHomeCylinderOnCommand = new RelayCommand(FoilHomeCylinderOn);
            FoilHomeCylinderOffCommand = new RelayCommand(FoilHomeCylinderOff);
            VacuumFoilOnCommand = new RelayCommand(VacuumFoilOn);
            VacuumFoilOffCommand = new RelayCommand(VacuumFoilOff);
            VacuumStripOnCommand = new RelayCommand(VacuumStripOn);
            VacuumStripOffCommand = new RelayCommand(VacuumStripOff);
            AdjustingCylinderUpCommand = new RelayCommand(AdjustingCylinderUp);
            AdjustingCylinderDownCommand = new RelayCommand(AdjustingCylinderDown);
            CancelCommand = new RelayCommand(Cancel);
            AdjustToStripSizeCommand = new AsyncTaskRelayCommand(AdjustToStripSize);
        }

        protected virtual void SaveConfiguration()
        {
            Workholder.SaveConfiguration("");
        }

        protected virtual void Clamp()
        {
            // true clamps and false releases the grippers; Unclamp below uses the same call with
            // false.
            Workholder.ClampGrippers(true, _cancellationTokenSource.Token);
        }

        protected virtual void Unclamp()
        {
            Workholder.ClampGrippers(false, _cancellationTokenSource.Token);
        }

        protected virtual void OpenPositionCylinder()
        {
            // true opens the position cylinder and false closes it, matching the
            // IsPositionCylinderOpen flag.
            Workholder.PositionCylinder(true, _cancellationTokenSource.Token);
        }

        protected virtual void ClosePositionCylinder()
        {
            Workholder.PositionCylinder(false, _cancellationTokenSource.Token);
        }

        protected virtual void MoveXCylinderOut()
        {
            // true moves the X cylinder out and false moves it in, matching IsXCylinderOut.
            Workholder.XCylinder(true, _cancellationTokenSource.Token);
        }

        protected virtual void MoveXCylinderIn()
        {
            Workholder.XCylinder(false, _cancellationTokenSource.Token);
        }

        protected virtual void FoilHomeCylinderOn()
        {
            Workholder.FoilHomeCylinder(true, _cancellationTokenSource.Token);
        }

        protected virtual void FoilHomeCylinderOff()
        {
            Workholder.FoilHomeCylinder(false, _cancellationTokenSource.Token);
        }

        protected virtual void VacuumFoilOn()
        {
            // Foil and strip vacuum follow the same pattern: true switches the vacuum on, false
            // switches it off.
            Workholder.VacuumFoil(true, _cancellationTokenSource.Token);
        }

        protected virtual void VacuumFoilOff()
        {
            Workholder.VacuumFoil(false, _cancellationTokenSource.Token);
        }

        protected virtual void VacuumStripOn()
        {
            Workholder.VacuumStrip(true, _cancellationTokenSource.Token);
        }

        protected virtual void VacuumStripOff()
        {
            Workholder.VacuumStrip(false, _cancellationTokenSource.Token);
        }

        protected virtual void AdjustingCylinderUp()
        {
            // The flag is inverted relative to the command name: moving the adjusting cylinder up
            // passes false, and moving it down passes true.
            Workholder.MoveAdjustingCylinder(false, _cancellationTokenSource.Token);
        }

        protected virtual void AdjustingCylinderDown()
        {
            Workholder.MoveAdjustingCylinder(true, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Cancelling signals every token already handed to running actions. The source is then
        /// disposed and replaced; without the new source, every later command would receive an
        /// already cancelled token and stop at once.
        /// </summary>
        protected virtual void Cancel()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Task.Run keeps the blocking adjustment off the calling thread. ConfigureAwait(false)
        /// means the rest of the method may continue on a pool thread. The token is read inside the
        /// lambda, so it comes from whichever source is current when the worker starts.
        /// </summary>
        protected virtual async Task AdjustToStripSize()
        {
            try
            {
                await Task.Run(() =>
                {
                    // Length is passed first and width second, each divided by 1000; for example,
                    // a length of 250 and a width of 70 become 0.25 and 0.07.
                    Workholder.AdjustToStripSize(StripLength / 1000, StripWidth / 1000, _cancellationTokenSource.Token);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any failure in the adjustment, including cancellation surfaced as an exception,
                // is caught here and passed to the shared handler with false, so it does not
                // propagate out of the async command.
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// A settable display name for the module with a default value; ModuleTemplate is a fixed
        /// string key.
        /// </summary>
        public override string ModuleName { get; set; }  = "Auto-adjustable workholder module";
        public override object ModuleTemplate { get; } = "ViewAutoAdjustableWorkholderModuleTemplate"; 
    }
}
