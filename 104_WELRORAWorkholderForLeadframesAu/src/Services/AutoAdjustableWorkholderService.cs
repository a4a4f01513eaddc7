/*
 * Drives the pneumatic cylinders, vacuum outputs and XY stage of an auto-adjustable leadframe
 * workholder, and reads its settings from XML. Initialize must run before the control and save
 * methods, which use the collaborators, IO model and settings it stores. Each pneumatic method
 * switches outputs through the IO service and then either waits for a bool flag to stay set or
 * sleeps a fixed settle time on the cancellation token's wait handle. The load, unload and
 * adjustment sequences chain these methods, and AdjustToStripSize caches the last size so an
 * unchanged request moves nothing. GetSettings fills a settings object from an XML document rooted
 * at WorkholderForLeadframesAutoAdjustable.
 */
namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using WELRORA.ApplicationService.Models;
    using WELRORA.MoveApi;
    using WELRORA.NuGet.SerializationService.ServiceUI;
    using WELRORA.UtilsManaged;
    using WELRORA.WorkholderForLeadframesAutoAdjustable.Models;

    internal class AutoAdjustableWorkholderService : IAutoAdjustableWorkholderService
    {
        /// <summary>
        /// Tolerance handed to Utils.AlmostEquals when CheckStripSize compares a requested size
        /// with the cached one; within it the size counts as unchanged and no adjustment runs.
        /// </summary>
        private const double PrecisionDoubleComparison = 0.00005;

        /// <summary>
        /// Passed to every sensor wait here: the flag is polled every 20 ms and must hold for 100
        /// ms, while the timeout differs per wait and comes from settings.
        /// </summary>
        private readonly TimeSpan _sensorCheckFrequency = TimeSpan.FromMilliseconds(20);
        private readonly TimeSpan _sensorStableTime = TimeSpan.FromMilliseconds(100);

        private ISerializationServiceUi _serializer;
        private IAutoAdjustableWorkholderDigitalIoService _digitalIoService;
        private ISimpleMoveApi _simpleMoveApi;
        private AutoAdjustableWorkholderSettings _settings;
        private DigitalIoModel _io;

        /// <summary>
        /// Size the table was last adjusted to. Both start at 0 and are written only as the last
        /// step of AdjustToStripSize, so an exception in any earlier step keeps the previous values
        /// and the next request with that size is not skipped.
        /// </summary>
        private double _stripLength;
        private double _stripWidth;

        /// <summary>
        /// Stores the collaborators and fetches _io once from the IO service; every method except
        /// MoveAdjustingCylinder, which reads DigitalIo again for its output, uses that reference.
        /// </summary>
        public void Initialize(
            ISerializationServiceUi serializer,
            IAutoAdjustableWorkholderDigitalIoService digitalIoService,
            ISimpleMoveApi simpleMoveApi,
            AutoAdjustableWorkholderSettings settings)
        {
            _serializer = serializer;
            _digitalIoService = digitalIoService;
            _simpleMoveApi = simpleMoveApi;
            _io = _digitalIoService.DigitalIo;

            _settings = settings;
        }

        /// <summary>
        /// A null or empty path is ignored without error; otherwise the serializer writes to that
        /// path.
        /// </summary>
        public void SaveConfiguration(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            _serializer.Serialize(filePath);
        }

        #region pneumatics

        /// <summary>
        /// Opening (clamp false) waits for the GripperOpen flag and then a settle time, while
        /// clamping has no sensor check, only GripperCloseWaitTime. WaitOne returns early on
        /// cancellation without throwing, so callers check the token themselves.
        /// </summary>
        public void ClampGrippers(bool clamp, CancellationToken cancellationToken)
        {
            _digitalIoService.SetOutput(_io.OutputGripperCylinder, clamp);

            if (clamp == false)
            {
                _digitalIoService.WaitForSensorDetection(nameof(_io.GripperOpen), () => _io.GripperOpen, _sensorCheckFrequency, _sensorStableTime, TimeSpan.FromSeconds(_settings.GripperOpenTimeout), cancellationToken);
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_settings.GripperOpenWaitTime));
            }
            else
            {
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_settings.GripperCloseWaitTime));
            }
        }

        public void MoveAdjustingCylinder(bool down, CancellationToken cancellationToken)
        {
            _digitalIoService.SetOutput(_digitalIoService.DigitalIo.OutputMoveAdjustingCylinderDown, down);

            // Raising adds a settle wait after the up sensor has been seen; lowering does not.
            if (down)
            {
                _digitalIoService.WaitForSensorDetection(nameof(_io.AdjustingCylinderDown), () => _io.AdjustingCylinderDown, _sensorCheckFrequency, _sensorStableTime, TimeSpan.FromSeconds(_settings.AdjustingCylinderDownTimeout), cancellationToken);
            }
            else
            {
                _digitalIoService.WaitForSensorDetection(nameof(_io.AdjustingCylinderUp), () => _io.AdjustingCylinderUp, _sensorCheckFrequency, _sensorStableTime, TimeSpan.FromSeconds(_settings.AdjustingCylinderUpTimeout), cancellationToken);
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_settings.AdjustingCylinderUpWaitTime));
            }
        }


        public void PositionCylinder(bool open, CancellationToken cancellationToken)
        {
            if (open)
            {
                // The opposite output is switched off before the requested one is switched on, so
                // this method never commands both valves together.
                _digitalIoService.SetOutput(_io.OutputPositionCylinderClose, false);
                _digitalIoService.SetOutput(_io.OutputPositionCylinderOpen, true);

                _digitalIoService.WaitForSensorDetection(nameof(_io.PositionCylinderOpen), () => _io.PositionCylinderOpen, _sensorCheckFrequency, _sensorStableTime, TimeSpan.FromSeconds(_settings.PositionCylinderOpenTimeout), cancellationToken);
            }
            else
            {
                _digitalIoService.SetOutput(_io.OutputPositionCylinderOpen, false);
                _digitalIoService.SetOutput(_io.OutputPositionCylinderClose, true);
                // Closing has no sensor to confirm it, so only this fixed wait separates it from
                // the next step.
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_settings.PositionCylinderCloseWaitTime));
            }
        }

        public void FoilHomeCylinder(bool on, CancellationToken cancellationToken)
        {
            _digitalIoService.SetOutput(_io.OutputFoilHomeCylinder, on);
            // Switching on waits for MaskAdjustingPosOK; switching off only waits a fixed time.
            if (on)
            {
                _digitalIoService.WaitForSensorDetection(nameof(_io.MaskAdjustingPosOK), () => _io.MaskAdjustingPosOK, _sensorCheckFrequency, _sensorStableTime, TimeSpan.FromSeconds(_settings.MaskAdjustingPosOkTimeout), cancellationToken);
            }
            else
            {
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_settings.FoilHomeCylinderOffWaitTime));
            }
        }

        public void XCylinder(bool @out, CancellationToken cancellationToken)
        {
            if (@out)
            {
                // Uses the same interlock as PositionCylinder. Only the out position is
                // sensor-checked; moving in relies on XCylinderWorkPosWaitTime.
                _digitalIoService.SetOutput(_io.OutputXCylinderIn, false);
                _digitalIoService.SetOutput(_io.OutputXCylinderOut, true);

                _digitalIoService.WaitForSensorDetection(nameof(_io.XCylinderOut), () => _io.XCylinderOut, _sensorCheckFrequency, _sensorStableTime, TimeSpan.FromSeconds(_settings.XCylinderLoadPosTimeout), cancellationToken);
            }
            else
            {
                _digitalIoService.SetOutput(_io.OutputXCylinderOut, false);
                _digitalIoService.SetOutput(_io.OutputXCylinderIn, true);
                
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_settings.XCylinderWorkPosWaitTime));
            }
        }

        public void VacuumFoil(bool on, CancellationToken cancellationToken)
        {
            // No flag is checked here, so the on and release wait times are the only delay before
            // the next step.
            _digitalIoService.SetOutput(_io.OutputVacuumFoil, on);

            cancellationToken.WaitHandle.WaitOne(on
                    ? TimeSpan.FromSeconds(_settings.VacuumFoilOnWaitTime)
                    : TimeSpan.FromSeconds(_settings.VacuumFoilReleaseWaitTime));
        }

        public void VacuumStrip(bool on, CancellationToken cancellationToken)
        {
            _digitalIoService.SetOutput(_io.OutputVacuumStrip, on);
            // The output is set before the check, so a cancelled call still switches the vacuum
            // and then throws OperationCanceledException.
            cancellationToken.ThrowIfCancellationRequested();
        }

        #endregion

        #region XY motion

        /// <summary>
        /// Adjust the workholder to a specific strip length and width.
        ///     1. It goes to FoilHome pos
        ///     2. Releases the foil
        ///     3. Pushes the home cylinder to wait for the foil have a good adjustment
        ///     4. Goes to the strip size position, before engaging the vacuum and moving the adjusting cylinder up
        /// </summary>
        public void AdjustToStripSize(double length, double width, CancellationToken cancellationToken)
        {
            // CheckStripSize throws for an out-of-range size before anything moves; an unchanged
            // size returns here without touching the hardware.
            bool mustChange;
            CheckStripSize(length, width, out mustChange);
            if (mustChange == false)
            {
                // Nothing to do
                return;
            }

            try
            {
                // Check the state
                if (_io.AdjustingCylinderUp == false)
                {
                    // Only elements not already in their moving state are driven there, and each
                    // call waits for its own sensor.
                    MoveAdjustingCylinder(down: false, cancellationToken);
                }

                if (_io.PositionCylinderOpen == false)
                {
                    PositionCylinder(open: true, cancellationToken);
                }

                if (_io.XCylinderOut == false)
                {
                    XCylinder(@out: true, cancellationToken);
                }

                if (_io.GripperOpen == false)
                {
                    ClampGrippers(false, cancellationToken);
                }

                // Re-reads all flags, including LeadframeDetected, which no step above acts on, so
                // a strip still on the table stops the adjustment before the stage moves.
                VerifyMovingState();

                // Order matters: at foil home the foil vacuum is released, the home cylinder
                // pushes until MaskAdjustingPosOK and retracts, and the adjusting cylinder is
                // lowered before the stage moves by the size difference.
                XyStageMove(_settings.AbsPositionFoilHome, cancellationToken);
                VacuumFoil(on: false, cancellationToken);
                FoilHomeCylinder(on: true, cancellationToken);
                FoilHomeCylinder(on: false, cancellationToken);
                MoveAdjustingCylinder(down: true, cancellationToken);

                XyStageSetStripSize(length, width);

                // The foil is held by vacuum again before the adjusting cylinder is raised.
                VacuumFoil(on: true, cancellationToken);

                MoveAdjustingCylinder(down: false, cancellationToken);

                _stripLength = length;
                _stripWidth = width;
            }
            catch
            {
                // Any failure, cancellation included, tries to raise the adjusting cylinder before
                // rethrowing; if that attempt throws, its exception replaces the original one.
                MoveAdjustingCylinder(down: false, cancellationToken);
                throw;
            }
        }

        #region Movement Methods

        private void XyStageMove(PositionWithEnabledAxes position, CancellationToken cancellationToken)
        {
            // The token does not interrupt the move; cancellation is only observed after
            // GotoPositionMaxSpeed returns.
            _simpleMoveApi.GotoPositionMaxSpeed(position);
            cancellationToken.ThrowIfCancellationRequested();
        }

        private void XyStageSetStripSize(double length, double width)
        {
            // Wir setzen die Foliengröße
            var deltaX = (_settings.VacuumTableLength - length);
            // The offsets are how much smaller the strip is than the vacuum table. Example: table
            // 0.24 x 0.1 and strip 0.2 x 0.05 give deltaX = 0.04 and deltaY = 0.05.
            var deltaY = (_settings.VacuumTableWidth - width);

            // A strip larger than the table in either direction gives a negative delta and is
            // rejected here, independently of CheckStripSize, whose limits come from other
            // settings.
            if (deltaX < 0 || deltaY < 0)
            {
                throw new WorkholderException($"Invalid foil movement: deltaX={deltaX}, deltaY={deltaY}. ", ApplicationErrors.InvalidFoilMovement);
            }

            // The target is absolute: foil home plus deltaX on X and minus deltaY on Y, so the
            // example above lands at (home.x + 0.04, home.y - 0.05). Concentricity correction
            // stays off, as it does for the configured positions.
            var relativePositionPa = new PositionWithEnabledAxes
            {
                x = _settings.AbsPositionFoilHome.x + deltaX, 
                y = _settings.AbsPositionFoilHome.y - deltaY, 
                MoveX = true, 
                MoveY = true, 
                ApplyConcentricityCorrection = false, 
                SwitchOffVirtualPAxis = true,
            };

            // No cancellation check follows; AdjustToStripSize continues straight to VacuumFoil.
            _simpleMoveApi.GotoPositionMaxSpeed(relativePositionPa);
        }


        /// <summary>Checks the new requested strip size.</summary>
        /// <param name="length">The requested strip length.</param>
        /// <param name="width">The requested strip width.</param>
        /// <param name="mustBeChanged">Returns true when the strip size is different compared to the strip currently loaded.</param>
        /// <exception cref="WorkholderException">If A strip's length/width should be outside its allowed range.</exception>
        public void CheckStripSize(double length, double width, out bool mustBeChanged)
        {
            // The change test does not depend on validity; an invalid size throws below whether or
            // not it differs from the cached one.
            var lengthChanged = Utils.AlmostEquals(_stripLength, length, PrecisionDoubleComparison) == false;
            var widthChanged = Utils.AlmostEquals(_stripWidth, width, PrecisionDoubleComparison) == false;
            mustBeChanged = widthChanged || lengthChanged;

            // Both bounds are inclusive: with limits 0.14 and 0.24, a length of exactly 0.24
            // passes and 0.2401 fails.
            bool isLengthValid = _settings.MinAllowedStripLength <= length && length <= _settings.MaxAllowedStripLength;
            bool isWidthValid = _settings.MinAllowedStripWidth <= width && width <= _settings.MaxAllowedStripWidth;
            
            if (isLengthValid && isWidthValid)
            {
                return;
            }
            var msg = new StringBuilder();
            if (isLengthValid == false)
            {
                msg.Append($"A strip's length ({length}) [mm] should be between [{_settings.MinAllowedStripLength}, {_settings.MaxAllowedStripLength}] [mm]");
            }

            if (isWidthValid == false)
            {
                // A line break separates the two messages only when both sizes fail.
                if (msg.Length > 0)
                {
                    msg.AppendLine();
                }
                msg.Append($"A strip's width {width} [mm] should be between [{_settings.MinAllowedStripWidth}, {_settings.MaxAllowedStripWidth}] [mm]");
            }

            // Both failures end up in one exception with code InvalidStripSize.
            throw new WorkholderException(msg.ToString(), ApplicationErrors.InvalidStripSize);
        }
        #endregion

        #endregion

        #region High level functions

        /// <summary>
        /// Switches the strip vacuum off, then the foil vacuum with its release wait, then opens
        /// the grippers and confirms that by sensor.
        /// </summary>
        public void UnclampLeadframeFromWorkholder(CancellationToken cancellationToken)
        {
            VacuumStrip(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            VacuumFoil(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            ClampGrippers(false, cancellationToken);
        }

        public void PrepareToLoad(CancellationToken cancellationToken)
        {
            // The position cylinder opening and the grippers opening are each sensor-confirmed
            // before the X cylinder goes out.
            PositionCylinder(open: true, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
 
            // this is invalidate protection.
            ClampGrippers(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            XCylinder(@out: true, cancellationToken);
        }

        public void PrepareToUnload(CancellationToken cancellationToken)
        {
            // After the position cylinder opens, moving the X cylinder in and clamping the
            // grippers use fixed waits rather than sensors.
            PositionCylinder(open: true, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            XCylinder(@out: false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            VacuumStrip(false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            
            ClampGrippers(clamp: true, cancellationToken);
        }

        public void MoveToLoadPosition(CancellationToken cancellationToken)
        {
            // Only the adjusting cylinder flag is checked here, not the full VerifyMovingState
            // set.
            if (_io.AdjustingCylinderDown)
            {
                throw new WorkholderException("Can not move to load position when the adjusting cylinder is down.", ApplicationErrors.MovingNotAllowed);
            }

            XyStageMove(_settings.AbsPositionStripLoad, cancellationToken);
        }

        public void MoveToUnloadPosition(CancellationToken cancellationToken)
        {
            if (_io.AdjustingCylinderDown)
            {
                throw new WorkholderException("Can not move to unload position when the adjusting cylinder is down.", ApplicationErrors.MovingNotAllowed);
            }

            XyStageMove(_settings.AbsPositionStripUnload, cancellationToken);
        }
        
        /// <summary>
        /// The initial wait needs LeadframeDetected to hold for 100 ms within StripDetectionTimeout
        /// before any output changes. Strip vacuum goes off before the position cylinder closes and
        /// on again afterwards, and closing has no sensor check, so only
        /// PositionCylinderCloseWaitTime separates the two.
        /// </summary>
        public void LoadStrip(CancellationToken cancellationToken)
        {
            // it is necessary wait for detection first in case the sensor is broken
            _digitalIoService.WaitForSensorDetection(nameof(DigitalIoModel.LeadframeDetected),
                                                     () => _io.LeadframeDetected,
                                                     _sensorCheckFrequency,
                                                     _sensorStableTime,
                                                     TimeSpan.FromSeconds(_settings.StripDetectionTimeout),
                                                     cancellationToken);
            // Sequence for Loading
            // 1. Close gripper to separate leadframes
            ClampGrippers(clamp: true, cancellationToken);

            // 2.  Cylinder in - leadframe into magazine
            XCylinder(@out: false, cancellationToken);

            // 3.  Vacuum strip on - foil not yet on 
            VacuumStrip(on: true, cancellationToken);
            
            // 4.  gripper open
            ClampGrippers(@clamp: false, cancellationToken);
            
            // 5.  carefully push leadframe onto vacuum table
            XCylinder(@out: true, cancellationToken);
            
            // 6.  Vacuum strip off
            VacuumStrip(@on: false, cancellationToken);
            
            // 7.  Position cylinder
            PositionCylinder(open: false, cancellationToken);
            
            // 8.  Vacuum strip on
            VacuumStrip(@on: true, cancellationToken);
        }

        /// <summary>
        /// Pushes the X cylinder out and opens the grippers, each confirmed by its sensor, and
        /// leaves the strip vacuum as it is.
        /// </summary>
        public void UnloadStrip(CancellationToken cancellationToken)
        {
            XCylinder(@out: true, cancellationToken);
            ClampGrippers(@clamp: false, cancellationToken);
        }
        #endregion

        private void VerifyMovingState()
        {
            // Collects every mismatch instead of stopping at the first. Example: closed grippers
            // and a present leadframe give "State not suitable for moving (LeadframeDetected =
            // True, GripperOpen = False)", in the order the checks run.
            var issues = new List<string>();
            if (_io.AdjustingCylinderUp == false)
            {
                issues.Add($"{nameof(_io.AdjustingCylinderUp)} = {_io.AdjustingCylinderUp}");
            }

            if (_io.AdjustingCylinderDown)
            {
                issues.Add($"{nameof(_io.AdjustingCylinderDown)} = {_io.AdjustingCylinderDown}");
            }

            if (_io.LeadframeDetected)
            {
                issues.Add($"{nameof(_io.LeadframeDetected)} = {_io.LeadframeDetected}");
            }

            if (_io.XCylinderOut == false)
            {
                issues.Add($"{nameof(_io.XCylinderOut)} = {_io.XCylinderOut}");
            }

            if (_io.GripperOpen == false)
            {
                issues.Add($"{nameof(_io.GripperOpen)} = {_io.GripperOpen}");
            }

            if (_io.PositionCylinderOpen == false)
            {
                issues.Add($"{nameof(_io.PositionCylinderOpen)} = {_io.PositionCylinderOpen}");
            }

            if (issues.Count > 0)
            {
                throw new WorkholderException($"State not suitable for moving (" + string.Join(", ", issues) + ")", ApplicationErrors.MovingNotAllowed);
            }
        }

        #region Serialization

        public AutoAdjustableWorkholderSettings GetSettings(byte[] bytes)
        {
            // Properties without a matching element keep the values the new object starts with.
            AutoAdjustableWorkholderSettings obj = new AutoAdjustableWorkholderSettings();
            using (var memoryStream = new MemoryStream(bytes))
            {
                // ConformanceLevel.Document requires a single root, and ReadStartElement then
                // throws XmlException if that root has another name.
                var xmlReaderSettings = new XmlReaderSettings{ConformanceLevel = ConformanceLevel.Document};
                using (var reader = XmlReader.Create(memoryStream, xmlReaderSettings))
                {
                    // Read the workholder element
                    reader.ReadStartElement("WorkholderForLeadframesAutoAdjustable");
                    ReadXml(reader, obj);
                    // ReadXml normally consumes the root end tag itself; this reads it only when
                    // the reader was left standing on an end tag.
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        reader.ReadEndElement();
                    }
                }
            }

            return obj;
        }

        private void ReadXml(XmlReader reader, AutoAdjustableWorkholderSettings settings)
        {
            // The reader may already stand on the first child element when no whitespace precedes it.
            var onElement = reader.NodeType == XmlNodeType.Element;
            // Without the flag, Read() would step past an element the reader already stands on,
            // and that element's value would be lost.
            while (onElement || reader.Read())
            {
                onElement = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Empty elements such as <VacuumTableLength/> carry no value and leave the
                        // setting unchanged.
                        if (!reader.IsEmptyElement)
                        {
                            var elementName = reader.Name;
                            ReadXmlElement(reader, elementName, settings);
                            // A position consumes its end tag, so the reader may already stand on
                            // the next element.
                            onElement = reader.NodeType == XmlNodeType.Element;
                        }

                        break;
                    // Consumes the enclosing end tag and stops reading this level.
                    case XmlNodeType.EndElement:
                        reader.ReadEndElement();
                        return;
                }
            }
        }
        private void ReadXmlElement(XmlReader reader, string elementName, AutoAdjustableWorkholderSettings settings)
        {
            // The tags are the WorkholderSettings property names via nameof, so renaming one of
            // those properties changes the XML tag that is recognised.
            switch (elementName)
            {
                case nameof(WorkholderSettings.AbsPositionFoilHome):
                    // Concentricity correction is forced off whatever the file says, matching the
                    // defaults' note that it must not be used for relative moves.
                    settings.AbsPositionFoilHome = PositionWithEnabledAxes.FromXml(reader);
                    settings.AbsPositionFoilHome.ApplyConcentricityCorrection = false;
                    break;

                case nameof(WorkholderSettings.AbsPositionStripLoad):
                    settings.AbsPositionStripLoad = PositionWithEnabledAxes.FromXml(reader);
                    settings.AbsPositionStripLoad.ApplyConcentricityCorrection = false;
                    break;

                case nameof(WorkholderSettings.AbsPositionStripUnload):
                    settings.AbsPositionStripUnload = PositionWithEnabledAxes.FromXml(reader);
                    settings.AbsPositionStripUnload.ApplyConcentricityCorrection = false;
                    break;

                case nameof(WorkholderSettings.MaxAllowedStripLength):
                    // Numbers are parsed with the invariant culture, so "0.24" with a dot reads
                    // the same under every machine locale; text that is not a number makes
                    // double.Parse throw FormatException.
                    settings.MaxAllowedStripLength = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.MinAllowedStripWidth):
                    settings.MinAllowedStripWidth = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
          
                case nameof(WorkholderSettings.MinAllowedStripLength):
                    settings.MinAllowedStripLength = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.MaxAllowedStripWidth):
                    settings.MaxAllowedStripWidth = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.VacuumTableLength):
                    settings.VacuumTableLength = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.VacuumTableWidth):
                    settings.VacuumTableWidth = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.StripDetectionTimeout):
                    settings.StripDetectionTimeout = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.GripperOpenTimeout):
                    settings.GripperOpenTimeout = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.GripperOpenWaitTime):
                    settings.GripperOpenWaitTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.GripperCloseWaitTime):
                    settings.GripperCloseWaitTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.AdjustingCylinderDownTimeout):
                    settings.AdjustingCylinderDownTimeout = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.AdjustingCylinderUpTimeout):
                    settings.AdjustingCylinderUpTimeout = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.AdjustingCylinderUpWaitTime):
                    settings.AdjustingCylinderUpWaitTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                // The tag keeps the OK spelling of WorkholderSettings, while the target property
                // is spelled Ok.
                case nameof(WorkholderSettings.MaskAdjustingPosOKTimeout):
                    settings.MaskAdjustingPosOkTimeout = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
            
                case nameof(WorkholderSettings.VacuumFoilReleaseWaitTime):
                    settings.VacuumFoilReleaseWaitTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.VacuumFoilOnWaitTime):
                    settings.VacuumFoilOnWaitTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.FoilHomeCylinderOffWaitTime):
                    settings.FoilHomeCylinderOffWaitTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.PositionCylinderOpenTimeout):
                    settings.PositionCylinderOpenTimeout = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.PositionCylinderCloseWaitTime):
                    settings.PositionCylinderCloseWaitTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.XCylinderLoadPosTimeout):
                    settings.XCylinderLoadPosTimeout = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                case nameof(WorkholderSettings.XCylinderWorkPosWaitTime):
                    settings.XCylinderWorkPosWaitTime = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                default:
                    // Any other tag is handed to XmlUtils.HandleUnhandledElement together with
                    // this type.
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                    break;
            }
        }
        #endregion

    }
}
