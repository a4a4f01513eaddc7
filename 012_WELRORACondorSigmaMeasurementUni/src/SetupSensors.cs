/*
 * Provides the production task that opens the sensor setup dialog for the measurement unit and its
 * sensor directory, then re-checks the unit's sensors to update IsDone. The check counts sensors
 * and valid serial numbers across the unit's sensor assemblies. It reports done only when both
 * counts match and are not zero.
 */
using WELRORA.SigmaInterfaces;
using System;
using System.Windows;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  /// <summary>
  /// Sets up the sensors and checks that every sensor has a valid serial number
  /// </summary>
  public class SetupSensors : BaseAssemblySetupSensor
  {
    private string sensorDirectory;
    #region Construction

    public SetupSensors(MU mu, string sensorDirectory, ISensorController sensorController, SharedClasses.IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider)
      : base(mu, sensorController, MachineParameters, ApplyLoadProvider)
    {
      this.sensorDirectory = sensorDirectory;
      Description = "Setting up sensors";
    }
    #endregion
    #region Implementation

    /// <summary>
    /// Returns true only when at least one sensor exists and every present sensor has a valid
    /// eight-digit serial. Null assembly slots are skipped, but an assembly without a sensor fails
    /// at once. A sensor with an empty serial is counted but never matched, so it fails at the end.
    /// Example: slots [null, "12345678", ""] give 2 sensors and 1 serial, so the result is false.
    /// </summary>
    private bool StatusCheck() {
        int countNumberSnBs = 0;
        int countNumberSensors=0;
        foreach (var sensorAssembly in mu.SensorAssemblies) {
            if (sensorAssembly == null) {
                continue;
            }

            var sensor = sensorAssembly.Sensor;
            if (sensor==null) {
                return false;
            }
            countNumberSensors++;

            var serialNumber = sensor.SerialNumber;
            if (!string.IsNullOrEmpty(serialNumber)) {
                if (!SensorAndAssignedFile.SerialNumberIsOk(serialNumber, 8)){
                    return false;
                }
                countNumberSnBs++;
            }
        }

        // The serial count never exceeds the sensor count, so this is the no-sensor case.
        if (countNumberSnBs==0 && countNumberSensors==0){
            return false;
        }

        if (countNumberSnBs == countNumberSensors) {
            return true;
        }

        return false;
    }
    #endregion

    //==========================================================================
    #region IProductionTask Members

    public override void Initialize()
    {
      IsDone = StatusCheck();
        // no thread
    }

    public override void Execute(Window parentWindow)
    {
        WpfControlExtensions.QueueInvoke(() =>
        {
            try {
                var usercontrol = new UserControlSetupSensors(mu, sensorDirectory);
                var window = Utils.GetSimpleWindowClose(
                    "Setting up the sensors ...",
                    usercontrol,
                    parentWindow);

                window.ShowDialog();

                // Runs the status check again after the dialog closes so IsDone reflects what the
                // operator set up.
                this.Initialize();
            } catch (Exception exception) {
                Utils.HandleException(exception, false);
            }
        });
    }

    #endregion
  }
}
