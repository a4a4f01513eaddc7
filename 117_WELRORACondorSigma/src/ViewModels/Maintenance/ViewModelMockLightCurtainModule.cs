/*
 * Lets a maintenance view read and flip the two sensors of the mock light curtain, the main one
 * and the redundant one. The two state properties query the service on every read instead of
 * caching. No change notification from the service is used here, so each toggle command raises
 * PropertyChanged itself to make the view read the new value.
 */
using System.Windows.Input;
using WELRORA.CondorSigma.Helper;
using WELRORA.Mock.LightCurtain.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelMockLightCurtainModule : ViewModelModuleBase
    {
        private IMockLightCurtainServiceUi _mockLightCurtain;

        public ICommand ToggleLightSensor1Command { get; private set; }
        public ICommand ToggleLightSensor2Command { get; private set; }

        /// <summary>
        /// Falls back to false while no service is set, so bindings evaluated before Initialize do
        /// not throw.
        /// </summary>
        public bool IsLightDetected => _mockLightCurtain?.IsLightDetected() ?? false;

        public bool IsRedundantLightDetected => _mockLightCurtain?.IsRedundantLightDetected() ?? false;

        public override string ModuleName { get; set; } = "Mock light curtain module";
        public override object ModuleTemplate { get; } = "ViewMockLightCurtainModuleTemplate";

        public void Initialize(
            IMockLightCurtainServiceUi mockLightCurtain,
            IUserRightsEvaluator userRightsEvaluator)
        {
            _mockLightCurtain = mockLightCurtain;
            UserRightsEvaluator = userRightsEvaluator;
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            ToggleLightSensor1Command = new RelayCommand(ToggleLightSensor1, "ViewModelMockLightCurtainModule.ToggleLightSensor1Command", true);
            ToggleLightSensor2Command = new RelayCommand(ToggleLightSensor2, "ViewModelMockLightCurtainModule.ToggleLightSensor2Command", true);
        }

        private void ToggleLightSensor1()
        {
            if (_mockLightCurtain == null)
                return;
            // Reads the current state and writes its negation, so a sensor showing true becomes
            // false and one showing false becomes true.
            var lightDetected = _mockLightCurtain.IsLightDetected();
            _mockLightCurtain.SetLightDetected(!lightDetected);
            RaisePropertyChanged(nameof(IsLightDetected));
        }

        private void ToggleLightSensor2()
        {
            if (_mockLightCurtain == null)
                return;
            var lightDetected = _mockLightCurtain.IsRedundantLightDetected();
            _mockLightCurtain.SetRedundantLightDetected(!lightDetected);
            RaisePropertyChanged(nameof(IsRedundantLightDetected));
        }
    }
}
