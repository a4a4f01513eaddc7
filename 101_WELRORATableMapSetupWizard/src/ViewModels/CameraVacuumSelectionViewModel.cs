/*
 * Gives a wizard view vacuum and camera stage commands that act on the Tester of a shared
 * TableMapModel. The two vacuum commands take an IOConnectionRule as their command parameter and
 * pass it to the Tester with true to apply and false to release. The stage command moves the
 * Tester to the model's selected stage position through WrapAroundJoyStick. Each handler reads
 * TableMapModel when it runs, so replacing the model later redirects all three commands.
 */
using System.Windows.Input;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SigmaInterfaces;
using WELRORA.TableMapSetupWizard.Models;

namespace WELRORA.TableMapSetupWizard.ViewModels
{
    public class CameraVacuumSelectionViewModel : BindableBase
    {
        #region Properties

        public ICommand ApplyVacuumCommand { get; private set; }

        public ICommand ReleaseVacuumCommand { get; private set; }

        public ICommand SelectedCameraStagePositionChangedCommand { get; private set; }

        public TableMapModel TableMapModel
        {
            get => GetProperty<TableMapModel>();
            set => SetProperty(value);
        }

        #endregion Properties

        #region Constructors

        public CameraVacuumSelectionViewModel(TableMapModel tableMapModel)
        {
            TableMapModel = tableMapModel;
            InitializeCommands();
        }

        #endregion Constructors

        #region Methods

        private void InitializeCommands()
        {
            ApplyVacuumCommand = new RelayCommand<IOConnectionRule>(ApplyVacuum);
            ReleaseVacuumCommand = new RelayCommand<IOConnectionRule>(ReleaseVacuum);
            SelectedCameraStagePositionChangedCommand =
                new AsyncRelayCommand(OnSelectedCameraStagePositionChanged);
        }

        private void ApplyVacuum(IOConnectionRule ioRule)
        {
            // The pattern `is { }` skips a null parameter, and the null-conditional chain does
            // nothing if the model or Tester is missing.
            if (ioRule is { })
                TableMapModel?.Tester?.ExecuteIOConnectionRule(ioRule, true);
        }

        private void ReleaseVacuum(IOConnectionRule ioRule)
        {
            if(ioRule is { })
                TableMapModel?.Tester?.ExecuteIOConnectionRule(ioRule, false);
        }

        private void OnSelectedCameraStagePositionChanged()
        {
            // These guards return silently, so the command does nothing until both a Tester and a
            // selected position exist.
            if (TableMapModel?.Tester == null)
                return;
            if (TableMapModel?.SelectedStagePosition == null)
                return;

            // The lambda reads SelectedStagePosition only when WrapAroundJoyStick invokes it, not
            // when the command fired.
            TableMapModel.Tester.WrapAroundJoyStick(
                () => TableMapModel.Tester.SetStagePosition(TableMapModel.SelectedStagePosition.StagePosition),
                true, true, false);
        }

        #endregion Methods
    }
}
