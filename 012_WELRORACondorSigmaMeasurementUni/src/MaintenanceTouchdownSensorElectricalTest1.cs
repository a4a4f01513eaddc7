/*
 * Maintenance task that sends the MU its touchdown test command and then reports failure to its
 * caller.
 */
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class MaintenanceTouchdownSensorElectricalTest1 : MaintenanceTaskWithDurationMu
    {
        public MaintenanceTouchdownSensorElectricalTest1(MU mu) : base(mu) { }

        public override string Description
        {
            get { return "Maintenance touchdown sensor: built-in test light sensitivity"; }
        }
        /// <summary>
        /// The sensor controller, the Z mover and the cancellation token are not used, so nothing
        /// here can stop the command once it is sent.
        /// </summary>
        public override void Execute(ISensorController sensorControllerDummy,
                                     IMoveZWithTDDetection moveZWithTDDetectionDummy,
                                     System.Threading.CancellationToken cancellationToken)
        {
            System.Diagnostics.Trace.WriteLine(GetType().Name + "." + WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("Execute"));
            mu.SendCommandMUTestTouchdownFunctionality();
            // Reached on every run in which the command returns, so callers always receive this
            // exception as the task's result.
            throw new WELRORA.CondorSigma.MaintenanceTaskException("'" + GetType().Name + "' failed");
        }
    }
}
