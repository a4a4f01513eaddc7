/*
 * Maintenance task that hands the touchdown test-pin step to the MU and passes on only the
 * cancellation token. It has no XML overrides, so loading and saving use only the base behaviour.
 */
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class MaintenanceTouchdownSensorElectricalTest2 : MaintenanceTaskWithDurationMu
    {
        public MaintenanceTouchdownSensorElectricalTest2(MU mu) : base(mu) { }

        public override string Description
        {
            get { return "Maintenance touchdown sensor: Electrical test"; }
        }
        /// <summary>
        /// The sensor controller and the Z mover are ignored; any cancelling is left to the MU call
        /// that receives the token.
        /// </summary>
        public override void Execute(ISensorController sensorControllerDummy,
                                     IMoveZWithTDDetection moveZWithTDDetectionDummy,
                                     System.Threading.CancellationToken cancellationToken)
        {
            System.Diagnostics.Trace.WriteLine(GetType().Name + "." + WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("Execute"));
            mu.ManipulateTestPinTouchdownSensor(cancellationToken);
        }
    }
}
