/*
 * Provides the production task that opens a modal dialog for calibrating the shear sensor's
 * touchdown detection and shear height clamp, passing the measurement unit and sensor controller
 * into that dialog.
 */
using WELRORA.SigmaInterfaces;
using System.Windows;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  /// <summary>
  /// Calibrates the touchdown detection and the shear height clamp of the shear sensor
  /// </summary>
  public class CalibrateShearSensorTouchdown : BaseAssemblySetupSensor
  {
    #region Construction

    public CalibrateShearSensorTouchdown(MU mu, ISensorController sensorController, SharedClasses.IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider)
      : base(mu, sensorController, MachineParameters, ApplyLoadProvider)
    {
        Description = "Calibrate shear sensor touchdown sensor";
    }

    #endregion

    //==========================================================================
    #region IProductionTask Members

    public override void Initialize()
    {
        // empty
    }

    public override void Execute(Window parentWindow)
    {
        WpfControlExtensions.QueueInvoke(() =>
        {
            // The control gets only the unit and the sensor controller; the machine parameters and
            // load provider are not passed on.
            var usercontrol = new UserControlCalibrateShearSensorTouchdown(mu, sensorController);
            var window = Utils.GetSimpleWindowClose(
                "performs the steps needed to complete ...",
                usercontrol,
                parentWindow);

            // Nothing is re-checked after ShowDialog returns, and Initialize is empty, so this
            // task never changes its own IsDone.
            window.ShowDialog();
        });
    }

    #endregion
  }
}
