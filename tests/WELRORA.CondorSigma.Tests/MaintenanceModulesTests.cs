/*
 * Runs two maintenance panel view models against Moq service mocks and checks which service calls
 * their commands make. The touchdown test initializes the module with the mocked sensor, sets both
 * levels and verifies that each command passes its value on unchanged. The loadport test does not
 * initialize; it injects the private service field by reflection and sets the cancellation source
 * before InitCommands.
 */
using System;
using System.Reflection;
using System.Threading;
using Moq;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.ViewModels.Maintenance;
using WELRORA.Keyence.TouchdownPositionSensor.ServiceUI;
using WELRORA.Loadport_OHT_AGV.ServiceUI;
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
            module.InitializeViewModelTouchdownPositionSensorModule(sensor.Object, new TouchdownPositionSensorServiceSettings(), null, null);

            module.CurrentTouchdownPosition = 0.00025;
            module.MaxTouchdownPosition = 0.002;
            module.SetTouchdownLevelCommand.Execute(null);
            module.SetMaxTouchdownLevelCommand.Execute(null);

            sensor.Verify(s => s.SetTouchdownPosition(0.00025));
            sensor.Verify(s => s.SetMaxTouchdownLevel(0.002));
        }

        /// <summary>
        /// InitializeLoadportModule shows WPF's system-safe wizard, which Mono cannot load: the test sets the
        /// service and the source the initialization leaves as it does.
        /// </summary>
        [Fact]
        public void LoadportPanelStartsTheDurationTestAfterInitialization()
        {
            var loadport = new Mock<ILoadportOHTAGVServiceUI>();
            var started = new ManualResetEventSlim();
            // The expected first argument is exactly 2; a call with any other value misses this
            // setup, so the event is never set and the wait below fails. The callback signals the
            // event, then throws OperationCanceledException as a cancelled wait would.
            loadport.Setup(l => l.WaitMoveMagazineToLeadframeLoaderReady(2, It.IsAny<CancellationToken>()))
                    .Callback(() => { started.Set(); throw new OperationCanceledException(); });
            var module = new ViewModelLoadportModule();
            typeof(ViewModelLoadportModule).GetField("_loadportOHTAGVServiceUI", BindingFlags.NonPublic | BindingFlags.Instance)
                                           .SetValue(module, loadport.Object);
            module.CancellationTokenSource = new CancellationTokenSource();
            module.InitCommands();

            module.StartDurationTestCommand.Execute(null);

            // Waiting up to 10 seconds allows for a command that runs the duration test on another
            // thread.
            Assert.True(started.Wait(TimeSpan.FromSeconds(10)));
        }
    }
}
