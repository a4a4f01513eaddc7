/*
 * Provides the production task that opens a modal sensor configuration dialog for the measurement
 * unit. It passes the dialog the sensor controller, the same controller seen as a force reader,
 * the machine parameters and the load provider.
 */
using WELRORA.SigmaInterfaces;
using System;
using System.Windows;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  /// <summary>
  /// Configures the sensors of the measurement unit
  /// </summary>
  public class ConfigureSensors : BaseAssemblySetupSensor
  {
    #region Construction

    public ConfigureSensors(MU mu, ISensorController sensorController, SharedClasses.IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider)
      : base(mu, sensorController, MachineParameters, ApplyLoadProvider)
    {
        Description = "Configuring the sensors";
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
            try {
                // The as-cast gives null when the controller does not implement IForceReader, and
                // the dialog then gets no force reader.
                var usercontrol = new UserControlConfigureSensors(mu, sensorController, sensorController as IForceReader, machineParameters, applyLoadProvider);
                var window = Utils.GetSimpleWindowClose(
                    "performs the steps needed to complete ...",
                    usercontrol,
                    parentWindow);
                window.ShowDialog();
            } catch (Exception exception) {
                // Any exception while building or showing the dialog is reported through
                // Utils.HandleException with false instead of propagating out of the queued
                // action.
                Utils.HandleException(exception, false);
            }
        });
    }

    #endregion
  }
}
