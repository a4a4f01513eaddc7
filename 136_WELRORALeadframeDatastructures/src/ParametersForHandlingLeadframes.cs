using System;
using Newtonsoft.Json;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// How this machine handles leadframes (metres, seconds, metres per second): where the sensor
    /// and mask are, the speeds and margins for detecting, pulling in and pushing back a
    /// leadframe. Stored on the loader as PeripheralFilename.
    /// </summary>
    public partial class ParametersForHandlingLeadframes : IParametersForHandlingLeadframes
    {
        public const string PeripheralFilename = "parametersforhandlingleadframes.json";

        public double WidthBasePlate { get; set; }
        public double OffsetEncoderToHeartOfMask { get; set; }
        public double XPositionLeftSideLeadframeAfterLoading { get; set; }
        public double DistanceFromSensorToHeartOfMask { get; set; }
        public double MaskWidth { get; set; }
        public double DistanceToMoveToTheRightBeforePushing { get; set; }
        public double WaitTimeBetweenLoadingLeadframeAndEdgeDetection { get; set; }
        public double MovingSpeedWithLeadframeInGrippers { get; set; }
        public double PushSpeedToBelt { get; set; }
        public double SearchLeadFrameSlowSpeed { get; set; }
        public double SearchLeadFrameFastSpeed { get; set; }
        public double MaxDistanceMoveLeft { get; set; }
        public double PushLeadframeBackMargin1 { get; set; }
        public double PushLeadframeBackMargin2 { get; set; }
        public double SensorDetectionWidthMargin { get; set; }
        public double MarginWhenPullingLeadframeIn { get; set; }
        public bool MaskBiggerThanStage { get; set; }
        public bool TwoGrippers { get; set; }
        public bool PushLeadframeIntoLoaderWithoutGripping { get; set; }
        public bool ExecuteLeadframeDetectSensorCheck { get; set; }

        /// <summary>
        /// Offset of the sensor from the stage position (the encoder): both are given relative to
        /// the heart of the mask.
        /// </summary>
        public double CalculateOffsetSensorToCurrentPosition()
        {
            return DistanceFromSensorToHeartOfMask - OffsetEncoderToHeartOfMask;
        }

        /// <summary>
        /// Where the right edge of a leadframe of this length is expected after loading: its left
        /// side at XPositionLeftSideLeadframeAfterLoading, seen by the sensor.
        /// </summary>
        public double CalculateExpectedPositionRightEdgeLeadframe(double leadframeLength)
        {
            return XPositionLeftSideLeadframeAfterLoading + leadframeLength - CalculateOffsetSensorToCurrentPosition();
        }

        /// <summary>
        /// Values for a machine that has none stored yet.
        /// </summary>
        public static ParametersForHandlingLeadframes GetDefault()
        {
            return new ParametersForHandlingLeadframes
            {
                WidthBasePlate = 0.1,
                OffsetEncoderToHeartOfMask = 0.03,
                XPositionLeftSideLeadframeAfterLoading = 0.0,
                DistanceFromSensorToHeartOfMask = 0.036,
                MaskWidth = 0.02,
                DistanceToMoveToTheRightBeforePushing = 0.005,
                WaitTimeBetweenLoadingLeadframeAndEdgeDetection = 0,
                MovingSpeedWithLeadframeInGrippers = 0.02,
                PushSpeedToBelt = 0.02,
                SearchLeadFrameSlowSpeed = 0.005,
                SearchLeadFrameFastSpeed = 0.05,
                MaxDistanceMoveLeft = 0.05,
                PushLeadframeBackMargin1 = 0.002,
                PushLeadframeBackMargin2 = 0.002,
                SensorDetectionWidthMargin = 0.001,
                MarginWhenPullingLeadframeIn = 0.001,
                MaskBiggerThanStage = false,
                TwoGrippers = false,
                PushLeadframeIntoLoaderWithoutGripping = false,
                ExecuteLeadframeDetectSensorCheck = true,
            };
        }

        public byte[] GetBytes()
        {
            return PeripheralJson.GetBytes(this);
        }

        public void SaveToPeripheral(IStoreFiles peripheral)
        {
            peripheral.WriteAllBytes(PeripheralFilename, GetBytes());
        }

        public static ParametersForHandlingLeadframes FromPeripheral(IStoreFiles peripheral)
        {
            return PeripheralJson.FromPeripheral<ParametersForHandlingLeadframes>(peripheral, PeripheralFilename,
                ApplicationErrorsLeadframeDataStructureRelated.CannotReadParametersForHandlingLeadframes);
        }
    }
}
