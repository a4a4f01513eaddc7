namespace WELRORA.Lib
{
    /// <summary>
    /// Impact pendulum unit. The measurement sequence runs InitializeForMeasurement, a start
    /// method, then polling of ImpactMeasurementFinished.
    /// </summary>
    public interface IMUImpact : IMeasurementUnit
    {
        void InitializeForMeasurement();
        /// <summary>
        /// This method starts the oscillation and returns when the measurement shall be started by calling ImpactMeasurementFinished
        /// </summary>
        bool ImpactMeasurementStart(double shearVelocity, double applicationWidth, out double samplingFrequencyPositionRealized, out double samplingFrequencyForceRealized, out double springForceRealized, out double angleRealized);

        /// <summary>
        /// Older version of measurement method without velocity parameter. Is planned to be discontinued!
        /// </summary>
        /// <param name="pendleAngularPositionBeforeStartMeasurement">[deg]</param>
        /// <param name="samplingFrequency">[Hz]</param>
        /// <param name="springForceBeforeStartMeasurement">[N]</param>
        /// <param name="pendleLinearPositionTriggerMeasurement">[um]. Pendel linear position where measurement shall be triggered</param>
        /// <param name="pendleLinearPositionApplyBrake">[um]. Position of sledge where brake will be applied to stop pendle movement</param>
        bool ImpactMeasurementStart(double samplingFrequency, double pendleAngularPositionBeforeStartMeasurement, double springForceBeforeStartMeasurement, double pendleLinearPositionTriggerMeasurement, double pendleLinearPositionApplyBrake, out double samplingFrequencyPositionRealized, out double samplingFrequencyForceRealized, out double springForceRealized, out double angleRealized);

        /// <summary>
        /// This method starts the impact measurement at the angular position triggerPositionLinear while moving there. Stopping the mvoement shall be initiated manually after holdTime after reaching the angular position triggerPositionLinear.
        /// </summary>
        /// <param name="pendleLinearPositionStart">um</param>
        /// <param name="springForce">N</param>
        /// <param name="pendleAngularPositionMovingTo">[deg]</param>
        /// <param name="samplingFrequency">[Hz]</param>
        /// <param name="triggerPositionLinear">um</param>
        /// <param name="holdTime">s</param>
        /// <param name="samplingFrequencyPositionRealized">returns as [1/20us]</param>
        /// <param name="samplingFrequencyForceRealized">returns as [1/20us]</param>
        /// <param name="springForceRealized">[N]</param>
        /// <param name="angleRealized">[deg]</param>
        void StartMeasuringWhileMoving(double pendleLinearPositionStart, double springForce, double pendleAngularPositionMovingTo, PidParameters pendlePidValues, double samplingFrequency, double triggerPositionLinear, double holdTime, out double samplingFrequencyPositionRealized, out double samplingFrequencyForceRealized, out double springForceRealized, out double angleRealized);

        /// <summary>
        /// returns true even if not finished. Starts the measurement if given position crossed. Brakes the pendle after some time.
        /// </summary>
        bool ImpactMeasurementFinished();
        /// <summary>
        /// This method is synchronous and returns if position is reached
        /// </summary>
        void ApplyStandbyImpact(double pendleLinearPositionRest, bool releasePendleInBetween2Measurements);
        
        /// <summary>
        /// Force and position samples have separate counts because they are taken at the two
        /// separately realized frequencies.
        /// </summary>
        int GetNumberOfForceSamples();
        double GetForceSample(int index);

        int GetNumberOfPositionSamples();
        /// <summary>
        /// sin and cos are raw short encoder channels from which the angle is derived.
        /// </summary>
        void GetPositionSample(int index, out double position, out double angle, out short sin, out short cos);
    }
}
