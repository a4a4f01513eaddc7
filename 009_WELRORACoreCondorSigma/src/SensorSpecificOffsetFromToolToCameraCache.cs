/*
 * Keeps one tool-to-camera offset in a shared instance, keyed by the last sensor serial number and
 * stage position. The tester is asked again only when either key differs from the remembered pair.
 */
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Remembers the last sensor specific tool-to-camera offset, so it is only fetched again when the sensor or stage position changes
    /// </summary>
    public sealed class SensorSpecificOffsetFromToolToCameraCache
    {
        public static SensorSpecificOffsetFromToolToCameraCache Instance { get; } = new SensorSpecificOffsetFromToolToCameraCache();

        public string RememberedSensorSerialNr { get; private set; }

        public StagePosition RememberedStagePosition { get; private set; }

        public BaseXYZPVector Offset { get; private set; }

        /// <summary>
        /// The initial empty vector is returned without a fetch only if a call passes a null serial
        /// together with StagePosition.Unknown.
        /// </summary>
        public SensorSpecificOffsetFromToolToCameraCache()
        {
            RememberedSensorSerialNr = null;
            RememberedStagePosition = StagePosition.Unknown;
            Offset = new BaseXYZPVector();
        }

        public BaseXYZPVector GetSensorSpecificOffsetFromToolToCamera(string serialNumber, StagePosition stagePosition, CoreCondorSigma tester)
        {
            // The remembered keys are updated only after the tester call returns, so a call that
            // throws leaves the previous cache entry in place.
            if (serialNumber != RememberedSensorSerialNr || stagePosition != RememberedStagePosition)
            {
                Offset = tester.GetSensorSpecificOffsetFromToolToCamera(serialNumber, stagePosition);
                RememberedSensorSerialNr = serialNumber;
                RememberedStagePosition = stagePosition;
            }

            return Offset;
        }

    }
}
