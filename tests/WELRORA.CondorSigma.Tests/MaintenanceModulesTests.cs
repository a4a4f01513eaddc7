using Moq;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.ViewModels.Maintenance;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
using Xunit;

namespace WELRORA.CondorSigma.Tests
{
    /// <summary>
    /// The maintenance panels (Views/Maintenance/ViewAvailableSoftwareModules.xaml) run their view models' commands.
    /// </summary>
    public class MaintenanceModulesTests
    {
        [Fact]
        public void TouchdownSensorPanelSendsTheTouchdownAndMaximumLevelsItHolds()
        {
            var sensor = new Mock<ITouchdownPositionSensorServiceUI>();
            var module = new ViewModelTouchdownPositionSensorModule();
            // The last two arguments are null; the two commands used here run without them.
            module.InitializeViewModelTouchdownPositionSensorModule(sensor.Object, new TouchdownPositionSensorServiceSettings(), null, null);

            // The two levels differ by a factor of eight, so swapping the commands fails the
            // verifies.
            module.CurrentTouchdownPosition = 0.00025;
            module.MaxTouchdownPosition = 0.002;
            module.SetTouchdownLevelCommand.Execute(null);
            module.SetMaxTouchdownLevelCommand.Execute(null);

            sensor.Verify(s => s.SetTouchdownPosition(0.00025));
            sensor.Verify(s => s.SetMaxTouchdownLevel(0.002));
        }
    }
}
