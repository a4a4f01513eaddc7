/*
 * Measures the surface height under the active sensor with a force-limited touchdown and records
 * the resulting Z. ExecuteAsync clears the previous height, unspreads, moves the parent to the
 * tool stage position and runs FindSurface. It then backs off by MoveUpAfterSurfaceDetectDistance,
 * calls ClampTool(false) and reads Z into _zheight. CalculatePosition publishes that height
 * through PositionWithIsRelative.DetectedZHeight, and GetDetectSurfaceZHeight returns it. Both
 * give null until a run with an active sensor has finished. ActionAsync is a guarded entry point
 * that runs ExecuteAsync only at the tool position.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The DetectSurfaceEntry will detect the surface height of a wafer or substrate.
    /// </summary>
    [System.Serializable]
    public class DetectSurfaceEntry : AutomationEntry, IAutomationEntryThatSetsZHeight
    {
        private double _LandingForce = 0.1;
        /// <summary>
        /// Velocity is in metres per second and the distances below are in metres, as their
        /// comments show.
        /// </summary>
        private double _LandingVelocity = 0.5E-3; //0.5 mm/s
        private double _MaxMoveDistance = 2E-3; //2.0 mm
        private double _MoveUpAfterSurfaceDetectDistance = 0.1E-3; //0.1 mm
        /// <summary>
        /// Null means the latest execution found no height: it was skipped for lack of a sensor, or
        /// it has not run yet.
        /// </summary>
        private double? _zheight;

        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Detect_surface; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public double LandingForce
        {
            get { return _LandingForce; }
            set
            {
                var newval = value;
                if (newval != _LandingForce)
                {
                    _LandingForce = newval;
                    OnPropertyChanged("LandingForce");
                }
            }
        }

        public double LandingVelocity
        {
            get { return _LandingVelocity; }
            set
            {
                var newval = value;
                if (newval != _LandingVelocity)
                {
                    _LandingVelocity = newval;
                    OnPropertyChanged("LandingVelocity");
                }
            }
        }

        public double MaxMoveDistance
        {
            get { return _MaxMoveDistance; }
            set
            {
                var newval = value;
                if (newval != _MaxMoveDistance)
                {
                    _MaxMoveDistance = newval;
                    OnPropertyChanged("MaxMoveDistance");
                }
            }
        }

        public double MoveUpAfterSurfaceDetectDistance
        {
            get { return _MoveUpAfterSurfaceDetectDistance; }
            set
            {
                var newval = value;
                if (newval != _MoveUpAfterSurfaceDetectDistance)
                {
                    _MoveUpAfterSurfaceDetectDistance = newval;
                    OnPropertyChanged("MoveUpAfterSurfaceDetectDistance");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the DetectSurfaceEntry class
        /// </summary>
        public DetectSurfaceEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.DetectSurface;
        }

        /// <summary>
        /// Calculates the appropriate ZHeight
        /// </summary>
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // DetectedZHeight is set through the type name, so every position calculated
            // afterwards sees this height. The input position is returned unchanged.
            PositionWithIsRelative.DetectedZHeight = _zheight;
            return poswithisrelative;
        }

        /// <summary>
        /// Executes the surface detection
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();
            var runsettings = GetActiveRunSettings();
            // Cleared first, so a skipped or aborted detection leaves null instead of a stale
            // height.
            _zheight = null;

            TesterServices.UnSpread(tester, runsettings);

            Parent.ToToolStagePosition(true);

            ISensorAssembly sensorAssembly = tester.CurrentlyActiveSensorAssembly;
            // Without an active sensor assembly or sensor, nothing is measured and no error is
            // raised.
            if (sensorAssembly != null && sensorAssembly.Sensor != null)
            {
                var landingParameters = new TouchdownParameters
                {
                    LandingForce = LandingForce,
                    LandingSpeed = LandingVelocity,
                    MaxDistanceFindSurface = MaxMoveDistance
                };

                SetRunAutomationMessage($"Detecting surface: {landingParameters.ToString()}");

                tester.FindSurface(landingParameters, CancellationToken.None);
                // An abort during FindSurface is detected through the AbortInProgress flag and
                // turned into an exception.
                if (tester.AbortInProgress)
                {
                    throw new RunAutomationException("Aborted, surface not detected", AutomationApplicationErrors.SurfaceNotdetected);
                }

                SetRunAutomationMessage($"Surface detected: {landingParameters.ToString()}");

                // after surface detection the Z-axis moves a little bit further down.
                // We want to measure aligment on this startin heigth
                var position = tester.GetPosition(true, true);
                position.z -= MoveUpAfterSurfaceDetectDistance;

                // The message shows micrometres: the default 0.1E-3 m × 1E6 gives "100.0 [µm]".
                SetRunAutomationMessage(string.Format(CultureInfo.InvariantCulture, "Moving up after surface detection: {0:F1} [µm]", 1E6 * MoveUpAfterSurfaceDetectDistance));
                // The relative move uses the negative distance, which the surrounding messages
                // describe as moving up, at the landing velocity.
                tester.LinearAxisMoveRelative(LinearAxis.ZAxis, -MoveUpAfterSurfaceDetectDistance, LandingVelocity);
                SetRunAutomationMessage(string.Format(CultureInfo.InvariantCulture, "Move after surface detection performed: {0:F1} [µm]", 1E6 * MoveUpAfterSurfaceDetectDistance));

                tester.ClampTool(false);
                // Read after the back-off and the clamp call, so the stored height is the
                // backed-off Z, not the contact point.
                var zpositionReadout = tester.GetPosition(true, true);
                _zheight = zpositionReadout.z;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Executes only when the tester is at the tool position, has a measurement unit and is not
        /// between two sensors. Otherwise it reports the message and throws.
        /// </summary>
        public async override Task ActionAsync(IndexedAutomationEntry indexedentry)
        {
            ITester tester = GetTester();
            IMeasurementUnit meas = tester.MeasurementUnit;
            if (tester.IsAtToolPosition && meas != null && !meas.InBetween2Sensors)
            {
                await ExecuteAsync(indexedentry).ConfigureAwait(false);
            }
            else
            {
                string message = "Detect surface action can only be performed at tool position when not in between sensors";
                SetRunAutomationMessage(message);
                throw new RunAutomationException(message, AutomationApplicationErrors.SurfaceNotdetected);
            }
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            // Force and lengths are formatted in the user's preferred units. The speed reuses the
            // length unit with "/s" appended.
            FormatterForceToUserPreference forceFormatter = new FormatterForceToUserPreference();
            object landingForce = forceFormatter.Convert(LandingForce, typeof(string), null, UnitForcePreset.Culture);

            FormatterLengthToUserPreference lengthFormatter = new FormatterLengthToUserPreference();
            object landingSpeed = lengthFormatter.Convert(LandingVelocity, typeof(string), null, UnitLengthPreset.Culture);
            object searchDistance = lengthFormatter.Convert(MaxMoveDistance, typeof(string), null, UnitLengthPreset.Culture);
            object distanceFromSurface = lengthFormatter.Convert(MoveUpAfterSurfaceDetectDistance,
                typeof(string), null, UnitLengthPreset.Culture);

            return $"Detect surface entry, landing force {landingForce} {UnitForcePreset.UnitInBrackets}, landing speed {landingSpeed} [{UnitLengthPreset.UnitInBrackets}/s], search distance {searchDistance} [{UnitLengthPreset.UnitInBrackets}], distance from surface {distanceFromSurface} [{UnitLengthPreset.UnitInBrackets}]";
        }

        /// <summary>
        /// Exposes the last detected height, null if none.
        /// </summary>
        public void GetDetectSurfaceZHeight(out double? zheight)
        {
            zheight = _zheight;
        }
    }
}
