/*
 * Exposes a rotational axis with its calibration in degrees per pulse and its maximum speed. It
 * also gives work-area bounds, both as set and corrected for rotational offset, and the homing
 * settings. The defaults for the clean-tool procedure come back as minimum and maximum position,
 * speed and maximum speed through four out parameters.
 */
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    public interface IHasPAxis
    {
        IAxisRotational Axis { get; }
        double PAxisCalibrationValueInDegreesPerPulse { get; }
        double MaxSpeed { get; }

        bool LimitWorkArea { get; }
        double WorkAreaMin { get; }
        double WorkAreaMax { get; }

        double WorkAreaMinCorrectedForRotationalOffset { get; }
        double WorkAreaMaxCorrectedForRotationalOffset { get; }

        HomingSensorType HomingSensorType { get; }
        bool HomeBeforeChangingSensor { get; }
        bool IsSuitedForIntegratedSensorAssembly { get; }
        void GetDefaultParametersCleanToolProcedure(out double minPosition, out double maxPosition, out double speed, out double maxSpeed);

    }
}
