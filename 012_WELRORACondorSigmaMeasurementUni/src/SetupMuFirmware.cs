/*
 * Defines a setup step that counts as done when the unit's firmware version equals versionShipped,
 * and otherwise flashes the image at pathNewestFirmware through the unit's bootloader.
 */
using WELRORA.BaseClasses;
using System.Windows;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class SetupMuFirmware : BaseMeasurementUnitSetUp.BaseAssemblySetupMu, IProductionTask
    {
        public SetupMuFirmware(MU mu, ISensorController sensorController,ITester tester) :base(mu,sensorController,tester)
        {
            Description = "Update MU firmware";
            ExecuteAutomatically = true;
        }

        public override void Initialize()
        {
            // The running version must equal versionShipped exactly; any other value leaves the
            // step not done.
            if (mu.VersionFirmware == mu.versionShipped)
            {
                IsDone = true;
            }
            else
            {
                IsDone = false;
            }
        }

        void UpdateMUFirmware(Window owner)
        {
             // Records the image path on the unit before the bootloader starts.
             mu.LastLocationMuFirmwareImage=mu.pathNewestFirmware;
             mu.StartBootloader(owner ); 
        }

        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this);

            if (IsDone)
            {
                Trace.WriteLine("No need to update the firmware (already running the latest version)");
            }

            if (string.IsNullOrEmpty(mu.pathNewestFirmware))
            {
                // The exception is not caught here, so a caller such as the automatic-actions loop
                // logs it and moves on to the next task.
                throw new MeasurementUnitException("Cannot update the measurement unit firmware, pathNewestFirmware is not set", ApplicationErrors.PathToLastestVersionOfFirmwareIsEmpty);
            }

            UpdateMUFirmware(parentWindow);


            // Re-reads the firmware version, so IsDone turns true only if the unit now reports
            // versionShipped.
            Initialize();
        }
    }
}
