/*
 * Sensor setup step that opens a modal window for calibrating the shear sensor touchdown
 * detection. Execute queues the work through WpfControlExtensions.QueueInvoke, and the window
 * hosts UserControlCalibrateShearSensorTouchdown with the shared measurement unit and sensor
 * controller. Initialize does nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.CondorSigma.Extensions;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class CalibrateShearSensorTouchdown : BaseAssemblySetupSensor, IProductionTask
    {
        public CalibrateShearSensorTouchdown(MU mu, ISensorController sensorController, IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider ) : base(mu, sensorController, MachineParameters, ApplyLoadProvider)
        {
            Description = @"Calibrate shear sensor touchdown sensor";
        }

        public override void Initialize()
        {

        }

        public override void Execute(Window parentWindow)
        {
            WpfControlExtensions.QueueInvoke(() =>
             {
                 // ShowDialog blocks the queued callback until the operator closes the window;
                 // only the unit and the controller reach the calibration control.
                 Utils.GetSimpleWindowClose("performs the steps needed to complete ...", new UserControlCalibrateShearSensorTouchdown(mu, sensorController), parentWindow, true).ShowDialog();
             });
        }
    }
}
