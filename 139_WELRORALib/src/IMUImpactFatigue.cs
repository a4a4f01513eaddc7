namespace WELRORA.Lib
{
    /// <summary>
    /// Fatigue impact unit. Call SingleImpactForFatigueMeasurementStart, then poll the Finished
    /// method until it stops returning FatigueTestNotFinished.
    /// </summary>
    public interface IMUImpactFatigue : IMeasurementUnit
    {
        void InitializeForMeasurement();
        /// <summary>
        /// executes a single impact for fatigue impact on an array of dies.
        /// </summary>
        /// <param name="pendleAngularPositionBeforeStartMeasurement">[deg]</param>
        /// <param name="pendleAngularPositionApplyBrake">[deg]</param>
        /// <param name="springForceBeforeStartMeasurement">[N]</param>
        bool SingleImpactForFatigueMeasurementStart(double pendleAngularPositionBeforeStartMeasurement, double pendleAngularPositionApplyBrake, double springForceBeforeStartMeasurement);
        /// <summary>
        /// returns
        /// EnFatigueTestState.FatigueTestNotFinished if it takes more time
        /// EnFatigueTestState.FatigueTestFinished if it has sucessfully been finished
        /// EnFatigueTestState.FatigueTestFinishedWithErrors if it has failed
        /// </summary>
        EnFatigueTestState SingleImpactForFatigueMeasurementFinished();
        /// <summary>
        /// pendleAngularPositionRest is given in deg, like the other angular positions.
        /// </summary>
        void ApplyStandbyImpactFatigue(double pendleAngularPositionRest);

        bool FatigueTestFinished();
    }
}
