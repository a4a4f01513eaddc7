/*
 * Sensor setup step that opens UserControlSetupSensors for the sensor directory and then sets
 * IsDone from the unit's sensor assemblies. StatusCheck passes only when at least one sensor
 * exists and every sensor carries an eight-digit serial number; Initialize stores that result in
 * IsDone, and Execute calls Initialize again after the dialog closes so the status reflects what
 * the operator changed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class SetupSensors : BaseAssemblySetupSensor, IProductionTask
    {
        private string sensorDirectory;

        public SetupSensors(MU mu, string sensorDirectory, ISensorController sensorController, IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider) : base(mu, sensorController, MachineParameters, ApplyLoadProvider)
        {
            this.sensorDirectory = sensorDirectory;
            Description = @"Setting up sensors";
        }

        private bool StatusCheck()
        {
            int assignedSensorSerialNumberCounter = 0;
            int nrOfSensors = 0;

            // Empty assembly slots are skipped, but an assembly without a Sensor fails the whole
            // check at once.
            foreach (var sa in mu.SensorAssemblies)
            {
                if (sa == null) continue;

                var sensor = sa.Sensor;

                if (sensor == null) return false;

                nrOfSensors++;

                string serialNumber = sensor.SerialNumber;

                // An empty serial counts as unassigned rather than invalid, so it causes failure
                // only through the final count comparison.
                if (!string.IsNullOrEmpty(serialNumber)) //could be null if no file is assigned
                {
                    if (!SensorAndAssignedFile.SerialNumberIsOk(serialNumber, 8))
                    {
                        return false;
                    }
                    else
                    {
                        assignedSensorSerialNumberCounter++;
                    }
                }                
            }

            // With no sensors both counters are zero; returning false here keeps an empty unit
            // from being reported done.
            if (assignedSensorSerialNumberCounter == 0 && nrOfSensors == 0)
            {
                return false;
            }

            // True only if every sensor had a valid serial: with three sensors and one empty
            // serial the counts are 2 and 3, giving false.
            if (assignedSensorSerialNumberCounter == nrOfSensors)
            { return true; }
            else
            { return false; }
        }

        public override void Initialize()
        {
            IsDone = StatusCheck();
        }

        public override void Execute(Window parentWindow)
        {
            WpfControlExtensions.QueueInvoke(() =>
             {
                 try
                 {
                     Utils.GetSimpleWindowClose("Setting up the sensors ...", new UserControlSetupSensors(mu, sensorDirectory), parentWindow, true).ShowDialog();
                     Initialize();
                 }
                 catch (Exception ex)
                 {
                 ex.HandleException(false);
                 }
             });
        }
    }
}
