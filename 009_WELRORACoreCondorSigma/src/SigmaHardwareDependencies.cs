namespace WELRORA.CoreCondorSigma
{
    static class SigmaHardwareDependencies
    {
        /// <summary>
        /// The move api allows as to specify an allowed error, it is the upper limit of the position error from the target in (m).
        /// Since the speed doesn't need to be zero at the end of the move, the AmbiguousPositions.acceptableLinearSystemError specifies the allowed error zone of a movement
        /// </summary>
        public const double Tolerance = 0.000003;

        /// <summary>
        /// Minimum absolute value of speed (m/s)
        /// </summary>
        public const double SpeedThreshold = 0.00000001;

        /// <summary>
        /// The move api allows us to specify an allowed error, it is the upper limit of the position error from the target in (m).
        /// Since the speed doesn't need to be zero at the end of the move, the AmbiguousPositions.AcceptableLinearSystemError specifies the allowed error zone of a movement.
        /// Below this value we check on the speed of the axes to decide whether it is in position and the movement has stopped or not.
        /// This value is chosen such that it is bigger the dspFirmware error which is $3-> 0.00000036 (head.bin (loadport))
        /// </summary>
        public const double AcceptablePositionErrorInM = 0.00000036;

        /// <summary>
        /// The move api allows us to specify an allowed error, it is the upper limit of the position error from the target in (deg)
        /// Since the speed doesn't need to be zero at the end of the move, the AmbiguousPositions.AcceptableLinearSystemError specifies the allowed error zone of a movement.
        /// Below this value we check on the speed of the axes to decide whether it is in position and the movement has stopped or not.
        /// This value is chosen such that it is bigger the dspFirmware rotational error which is $3-> 0.008(.header.bin (loadport))
        /// </summary>
        public const double AcceptableRotationalPositionErrorInDeg = 0.01;

        /// <summary>
        /// Minimal speed in m/s that can be realized
        /// </summary>
        public const double OptimizedMinimumSpeed = 0.00001;

        /// <summary>
        /// Period length the ActualValueIndicator must at least have
        /// </summary>
        public const double PeriodLength = 70.55555555555556e-6;

        /// <summary>
        /// Zero; adding it leaves positions unchanged.
        /// </summary>
        public const double PositionOffset = 0.0;
    }
}
