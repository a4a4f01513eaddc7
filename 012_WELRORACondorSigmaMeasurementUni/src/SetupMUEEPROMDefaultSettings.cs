/*
 * Defines a setup step that writes a default configuration to the unit and stores it. It counts as
 * done when the head rotation bearing is Cylindrical and the position detect flag is Small.
 */
using System;
using WELRORA.BaseClasses;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;

using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.MeasurementUnitInterface;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    class SetupMUEEPROMDefaultSettings : BaseMeasurementUnitSetUp.BaseAssemblySetupMu, IProductionTask
    {
        public SetupMUEEPROMDefaultSettings(MU mu, ISensorController sensorController, ITester tester) : base(mu, sensorController, tester)
        {
            Description = "Initial setup of the configuration in EEPROM of MU";
            ExecuteAutomatically = true;
        }

        /// <summary>
        /// Both settings must match; if either differs, the defaults are treated as not yet
        /// applied.
        /// </summary>
        private bool DefaultMuValuesInitialised()
        {
            if (mu.HeadRotationBearing != HeadRotationBearing.Cylindrical)
            {
                return false;
            }
            if (mu.HeadRotationPositionDetectFlag != HeadRotationPositionDetectFlag.Small)
            {
                return false;
            }
            return true;
        }

        public override void Initialize()
        {
            IsDone = DefaultMuValuesInitialised();
        }

        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                // Generates the defaults and then stores them, so what is stored is the newly
                // generated configuration.
                mu.GenerateDefaultConfig();
                mu.StoreConfiguration();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            // Runs even after a logged failure, so IsDone reflects the unit's real settings rather
            // than whether the call succeeded.
            Initialize();
        }
    }
}
