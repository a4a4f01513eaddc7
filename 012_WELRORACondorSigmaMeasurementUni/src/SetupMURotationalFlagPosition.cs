/*
 * Defines a setup step that selects sensor position 0 on the tester after the operator confirms it
 * is safe to rotate. It counts as done when the unit's sensorPosition is SENSOR0.
 */
using WELRORA.BaseClasses;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.MeasurementUnitInterface;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class SetupMURotationalFlagPosition : BaseMeasurementUnitSetUp.BaseAssemblySetupMu, IProductionTask
    {
        public SetupMURotationalFlagPosition(MU mu, ISensorController sensorController, ITester tester) : base(mu, sensorController, tester)
        {
            Description = "Check rotational flag position";
            ExecuteAutomatically = true;
        }

        public override void Initialize()
        {
            // Any position other than SENSOR0 marks the step as not done.
            if (mu.sensorPosition == SensorId.SENSOR0)
            {
                IsDone = true;
            }
            else
            {
                IsDone = false;
            }
        }

        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this);

            // Only Cancel, which is also the default result, aborts with nothing changed; OK goes
            // on to the rotation.
            if (Utils.MessageBoxImpl.MessageBoxShow(parentWindow, "Make sure the RMU is high enough to rotate safely. Proceed? save the settings before switching off the machine", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            //Rotational Flag Position
            tester.SelectSensorByPosition((int)SensorId.SENSOR0, true);

            // Reads mu.sensorPosition again; the step becomes done only if the unit has updated
            // that field by this point.
            Initialize();
        }
    }
}
