/*
 * Decodes binary command messages for the motion, joystick and force-measurement command groups of
 * the simulated tester and passes the decoded operands to the matching HandleCommand… method. Each
 * parser is entered with the index already past the group byte at data[0], reads the command byte
 * at data[1], and then reads that command's operands in a fixed order. Enum and flag operands take
 * one byte, UInt16 values two, Int32 and UInt32 values four, and doubles eight. Each parser
 * returns the index one past the last byte it consumed. An unknown command is traced and reported
 * back with the two header bytes through SendGenericEventCommandNotImplemented.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator, IXmlSerializable, IDisposable, IDataSender
    {
        #region DispatchCommand Parsing Helpers
        /// <summary>
        /// Decodes one motion-group command from data, starting at index i (always 1), and returns
        /// the index just past its last operand. Each case reads its operands first and calls its
        /// handler only after all of them are read, so a buffer that ends early throws from an
        /// indexer read before that handler runs. For example, MoveAbsPositionLinear returns 19: 2
        /// header bytes, 1 axis byte and two 8-byte doubles.
        /// </summary>
        private int ParseMotionCommand(byte[] data, int i)
        {
            // Every offset below assumes data[0] holds the group index and data[1] the command.
            // The default branch also sends those two bytes back unchanged.
            Trace.Assert(i == 1);    // move past byte that contains index into table of command groups

            // Casting a byte to the enum performs no range check. A byte that matches no case
            // below falls through to the default branch instead of throwing.
            commandGroupMotion command = (commandGroupMotion)data[i++];

            switch (command)
            {
                // Layout after the command byte: axes (1 byte), event selection (1 byte),
                // subscribe flag (1 byte). Entered at i = 2, this case returns 5.
                case commandGroupMotion.SubscribeToEvent:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];
                        eventGroupMotion events = (eventGroupMotion)data[i++];
                        // TesterBitConverter takes i by value, so it cannot move the index itself.
                        // The explicit i += 1 is what keeps the next read, and the returned
                        // length, correct; the same holds for every += that follows a converter
                        // call.
                        bool subscribe = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandMotionSubscribeToEvent(axes, events, subscribe);
                        break;
                    }

                // Same first two operands as SubscribeToEvent but without the flag byte, so this
                // case returns 4.
                case commandGroupMotion.SendEventOnce:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];
                        eventGroupMotion events = (eventGroupMotion)data[i++];

                        HandleCommandMotionSendEventOnce(axes, events);
                        break;
                    }

                case commandGroupMotion.Abort:
                    {
                        // nothing more to read

                        HandleCommandMotionAbort();
                        break;
                    }

                // Only the axis byte follows the command. Several cases below use this same
                // one-byte layout and return 3.
                case commandGroupMotion.Stop:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];

                        HandleCommandMotionStop(axes);
                        break;
                    }

                case commandGroupMotion.ClearPosition:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];

                        HandleCommandMotionClearPosition(axes);
                        break;
                    }

                // Worked offsets: i = 2 at entry, the axis byte moves it to 3, position occupies
                // bytes 3..10, and speed occupies bytes 11..18. The case returns 19.
                case commandGroupMotion.MoveAbsPositionLinear:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];
                        // A double is always eight bytes, so each double read is followed by i +=
                        // 8. Skipping one of these adds would shift every later operand by eight
                        // bytes.
                        double position = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double speed = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionMoveAbsPositionLinear(motionAxes, position, speed);
                        break;
                    }

                // Same byte layout as MoveAbsPositionLinear (axis byte, then two doubles,
                // returning 19). Only the meaning of the first double and the handler called
                // differ.
                case commandGroupMotion.MoveRelPositionLinear:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];
                        double move = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double speed = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionMoveRelPositionLinear(motionAxes, move, speed);
                        break;
                    }

                case commandGroupMotion.StartHoming:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];

                        HandleCommandMotionStartHoming(axes);
                        break;
                    }

                // Layout: axis (1), acceleration (8), deceleration (8), knee start (8), motor type
                // (1), motor type parameter (8). Traced from i = 2, the index moves to 3, 11, 19,
                // 27, 28 and 36, and 36 is returned.
                case commandGroupMotion.SetPropertiesLinear:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];
                        double acceleration = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double deceleration = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double kneeStart = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        // The motor type is one byte sitting between doubles, so the double after
                        // it starts at an odd offset (28). The converter reads at whatever index
                        // it is given.
                        MotorType motorType = (MotorType)data[i++];
                        double motorTypeParam = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetPropertiesLinear(motionAxes, acceleration, deceleration, kneeStart, motorType, motorTypeParam);
                        break;
                    }

                // Axis byte followed by two doubles: 1 + 8 + 8 bytes, returning 19.
                case commandGroupMotion.SetMaxAccelMaxDecel:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];
                        double maxAcceleration = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double maxDeceleration = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetMaxAccelerationMaxDeceleration(motionAxes, maxAcceleration, maxDeceleration);
                        break;
                    }

                // Same size as SetMaxAccelMaxDecel (axis byte and two doubles, returning 19), but
                // it goes to a different handler.
                case commandGroupMotion.SetPropertiesLinearWorkArea:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];
                        double acceleration = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double deceleration = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetPropertiesLinearWorkArea(motionAxes, acceleration, deceleration);
                        break;
                    }

                // Takes only the axis byte and returns 3.
                case commandGroupMotion.StartCalibrationRun:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];

                        HandleCommandMotionStartCalibrationRun(motionAxes);
                        break;
                    }

                // Layout: axis (1), segment index as UInt32 (4), target position (8), speed (8),
                // final-segment flag (1), hard-stop flag (1). From i = 2 the index moves to 3, 7,
                // 15, 23, 24 and 25, and 25 is returned.
                case commandGroupMotion.SetSegmentPosition:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];
                        // The segment index is an unsigned 32-bit value and occupies four bytes,
                        // hence i += 4.
                        uint index = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        double targetPosition = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double speed = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        bool isFinalSegment = TesterBitConverter.ToBoolean(data, i);
                        i += 1;
                        bool isHardStop = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandMotionSetSegmentPosition(axes, index, targetPosition, speed, isFinalSegment, isHardStop);
                        break;
                    }

                // Axis byte plus one double, returning 11.
                case commandGroupMotion.SetMachineReferencePosition:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];
                        double machineReferencePosition = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetMachineReferencePosition(axes, machineReferencePosition);
                        break;
                    }

                // Carries only the axis byte. Any reply is left to the handler; this parser only
                // decodes.
                case commandGroupMotion.GetDriverFirmwareVersion:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];

                        HandleCommandMotionGetDriverFirmwareVersion(axes);
                        break;
                    }

                // Same one-byte operand layout as GetDriverFirmwareVersion, returning 3.
                case commandGroupMotion.GetDriverApplicationID:
                    {
                        MotionAxes axes = (MotionAxes)data[i++];

                        HandleCommandMotionGetDriverApplicationID(axes);
                        break;
                    }

                case commandGroupMotion.ResetMotorDrivers:
                    {
                        // nothing more to read

                        HandleCommandMotionResetMotorDrivers();
                        break;
                    }

                // This command has no axis byte. Its only operand is a single byte cast to
                // PositionDataType, so it returns 3.
                case commandGroupMotion.SetPositionDataType:
                    {
                        PositionDataType positionDataType = (PositionDataType)data[i++];

                        HandleCommandMotionSetPositionDataType(positionDataType);
                        break;
                    }

                // Four doubles with no leading axis byte (returns 34). SetPidParamsPerAxis below
                // carries the same four doubles after an axis byte and returns 35.
                case commandGroupMotion.SetPidParams:
                    {
                        double proportional = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double integral = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double derivative = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double offset = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetPidParams(proportional, integral, derivative, offset);
                        break;
                    }

                // Axis byte plus one double factor, returning 11.
                case commandGroupMotion.ApplyEncoderCalibrationFactor:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];
                        double factor = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionApplyEncoderCalibrationFactor(motionAxes, factor);
                        break;
                    }

                // Differs from SetPidParams only by the leading axis byte, so every double here
                // sits one byte later.
                case commandGroupMotion.SetPidParamsPerAxis:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];
                        double proportional = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double integral = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double derivative = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double offset = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetPidParamsPerAxis(motionAxes, proportional, integral, derivative, offset);
                        break;
                    }

                // Axis byte plus two doubles, returning 19.
                case commandGroupMotion.SetFeedForwardParamsPerAxis:
                    {
                        MotionAxes motionAxes = (MotionAxes)data[i++];
                        double torque = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double factor = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetFeedForwardParamsPerAxis(motionAxes, torque, factor);
                        break;
                    }

                // Two UInt32 resolutions and no axis byte: from i = 2 the index moves to 6 and
                // then 10, which is returned.
                case commandGroupMotion.StartTransmissionOfXYTableMapValues:
                    {
                        uint xResolutionInMicrons = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint yResolutionInMicrons = TesterBitConverter.ToUInt32(data, i);
                        i += 4;

                        HandleCommandMotionStartTransmissionOfXYTableMapValues(xResolutionInMicrons, yResolutionInMicrons);
                        break;
                    }

                // Extends StartTransmissionOfXYTableMapValues with a third UInt32 point count, so
                // it returns 14 instead of 10.
                case commandGroupMotion.StartTransmissionOfXYTableMapValuesEx:
                    {
                        uint xResolutionInMicrons = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint yResolutionInMicrons = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint numOfPoints = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        HandleCommandMotionStartTransmissionOfXYTableMapValuesEx(xResolutionInMicrons, yResolutionInMicrons, numOfPoints);
                        break;
                    }

                // Layout: x and y grid positions as UInt32 (4 bytes each), then four doubles for
                // the 0, 90, 180 and 270 values. From i = 2 the index moves to 6, 10, 18, 26, 34
                // and 42, and 42 is returned.
                case commandGroupMotion.SetXYTableMapValue:
                    {
                        uint xPos = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint yPos = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        double values0 = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double values90 = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double values180 = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double values270 = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetXYTableMapValue(xPos, yPos, values0, values90, values180, values270);
                        break;
                    }

                case commandGroupMotion.StopTransmissionOfXYTableMapValues:
                    {
                        // nothing more to read

                        HandleCommandMotionStopTransmissionOfXYTableMapValues();
                        break;
                    }

                // A single flag byte, returning 3.
                case commandGroupMotion.EnableXYTableMap:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandMotionEnableXYTableMap(enable);
                        break;
                    }

                // Flag byte followed by a UInt32, returning 7.
                case commandGroupMotion.EnableStageCalibrationMapEx:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;
                        uint effectiveContactSurface = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        HandleCommandMotionEnableStageCalibrationMapEx(enable, effectiveContactSurface);
                        break;
                    }

                // A single flag byte, returning 3.
                case commandGroupMotion.EnableDebugLoggingToPc:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandMotionEnableDebugLoggingToPc(enable);
                        break;
                    }

                // Three doubles with no axis byte, returning 26.
                case commandGroupMotion.SetMotorCurrentStages:
                    {
                        double current0 = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double current1 = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double current2 = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetMotorCurrentStages(current0, current1, current2);
                        break;
                    }

                // Same three-double layout as SetMotorCurrentStages (returns 26), routed to the
                // standby handler.
                case commandGroupMotion.SetStandbyMotorCurrentStages:
                    {
                        double current0 = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double current1 = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double current2 = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionSetStandbyMotorCurrentStages(current0, current1, current2);
                        break;
                    }

                // Flag byte and two doubles: from i = 2 the index moves to 3, 11 and 19, and 19 is
                // returned.
                case commandGroupMotion.EnableRolloutDistance:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;
                        double distanceMicrons = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double durationMicrons = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandMotionEnableRolloutDistance(enable, distanceMicrons, durationMicrons);
                        break;
                    }

                // A single flag byte, returning 3.
                case commandGroupMotion.PrepareMoves:
                    {
                        bool resolve = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandMotionPrepareMoves(resolve);
                        break;
                    }

                // No operands follow the command byte, so i stays at 2 and 2 is returned.
                case commandGroupMotion.ExecuteMoves:
                    {
                        HandleCommandMotionExecuteMoves();
                        break;
                    }

                // Reached for any command byte with no case above, including values that name no
                // enum member.
                default:
                    Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}({command}): N.Y.I.");

                    // send generic event with error code
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    // Jumping to the end of the buffer means no operand is read. The returned
                    // index equals data.Length whatever follows the command byte.
                    i = data.Length;
                    break;
            }

            // For every case except the default, this is the header length plus exactly the
            // operand bytes that case read.
            return i;
        }

        /// <summary>
        /// Decodes one joystick-group command in the same way as ParseMotionCommand. It reads the
        /// command byte at data[1], reads that command's operands in order, calls one handler, and
        /// returns the index after the last operand. Axes are one byte here, but button identifiers
        /// are two-byte UInt16 values.
        /// </summary>
        private int ParseJoysticksCommand(byte[] data, int i)
        {
            Trace.Assert(i == 1);    // move past byte that contains index into table of command groups

            commandGroupJoysticks command = (commandGroupJoysticks)data[i++];

            switch (command)
            {
                // Axes byte, event byte and subscribe flag, returning 5.
                case commandGroupJoysticks.SubscribeToEvent:
                    {
                        JoystickAxes axes = (JoystickAxes)data[i++];
                        eventGroupJoysticks events = (eventGroupJoysticks)data[i++];
                        bool subscribe = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandJoysticksSubscribeToEvent(axes, events, subscribe);
                        break;
                    }

                // Axes byte and event byte with no flag, returning 4.
                case commandGroupJoysticks.SendEventOnce:
                    {
                        JoystickAxes axes = (JoystickAxes)data[i++];
                        eventGroupJoysticks events = (eventGroupJoysticks)data[i++];

                        HandleCommandJoysticksSendEventOnce(axes, events);
                        break;
                    }

                // The zero point is a UInt16, so it advances i by 2. The case returns 5.
                case commandGroupJoysticks.SetZeroPointJoystick:
                    {
                        JoystickAxes axes = (JoystickAxes)data[i++];
                        UInt16 zeroPoint = TesterBitConverter.ToUInt16(data, i);
                        i += 2;

                        HandleCommandJoysticksSetZeroPointJoystick(axes, zeroPoint);
                        break;
                    }

                // Only a reset flag and no axis byte, returning 3.
                case commandGroupJoysticks.CalibrateAll:
                    {
                        bool resetCalibration = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandJoysticksCalibrateAll(resetCalibration);
                        break;
                    }

                // The button is read as a UInt16 and then cast, so it takes two bytes, unlike the
                // one-byte axes fields. The case returns 4.
                case commandGroupJoysticks.SimulateButtonPress:
                    {
                        JoystickButtons button = (JoystickButtons)TesterBitConverter.ToUInt16(data, i);
                        i += 2;

                        HandleCommandJoysticksSimulateButtonPress(button);
                        break;
                    }

                // Layout: axes (1), profile type as UInt16 (2), then five doubles. From i = 2 the
                // index moves to 3 and 5, then by eight five times to 45, which is returned.
                case commandGroupJoysticks.SetProfileParameters:
                    {
                        JoystickAxes axes = (JoystickAxes)data[i++];
                        UInt16 type = TesterBitConverter.ToUInt16(data, i);
                        i += 2;
                        double minSpeed = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double maxSpeed = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double profileFactorA = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double profileFactorB = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double profileFactorC = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandSetProfileParameters(axes, type, minSpeed, maxSpeed, profileFactorA, profileFactorB, profileFactorC);
                        break;
                    }

                // Two-byte button followed by a one-byte press flag, returning 5.
                case commandGroupJoysticks.SimulateButtonPressOrRelease:
                    {
                        JoystickButtons button = (JoystickButtons)TesterBitConverter.ToUInt16(data, i);
                        i += 2;
                        bool press = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandJoysticksSimulateButtonPressOrRelease(button, press);
                        break;
                    }

                // Unknown joystick commands are handled as in the motion parser: traced, reported
                // with data[0] and data[1], and the index is set to the buffer length.
                default:
                    Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}({command}): N.Y.I.");
                    // send generic event with error code
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    i = data.Length;
                    break;
            }

            return i;
        }

        /// <summary>
        /// Decodes one force-measurement command in the same way as the other parsers. It also
        /// includes the variable-length filter coefficient messages, where Int32 counts in the
        /// message set how many doubles are read. The parser keeps no state between calls. Any
        /// assembly of coefficients that spans several messages is left to the handlers.
        /// </summary>
        private int ParseForceMeasurementsCommand(byte[] data, int i)
        {
            Trace.Assert(i == 1);    // move past byte that contains index into table of command groups

            commandGroupForceMeasurements command = (commandGroupForceMeasurements)data[i++];

            switch (command)
            {
                // Force commands carry no axis byte. The event selection comes right after the
                // command byte, so this case returns 4.
                case commandGroupForceMeasurements.SubscribeToEvent:
                    {
                        eventGroupForceMeasurements events = (eventGroupForceMeasurements)data[i++];
                        bool subscribe = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandForceMeasurementsSubscribeToEvent(events, subscribe);
                        break;
                    }

                case commandGroupForceMeasurements.SendEventOnce:
                    {
                        eventGroupForceMeasurements events = (eventGroupForceMeasurements)data[i++];

                        HandleCommandForceMeasurementsSendEventOnce(events);
                        break;
                    }

                // The limit is a double, returning 10.
                case commandGroupForceMeasurements.SetForceLimitADCCounts:
                    {
                        double forceLimit = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandForceMeasurementsSetForceLimitADCCounts(forceLimit);
                        break;
                    }

                // No operands; the index stays at 2.
                case commandGroupForceMeasurements.ResetIndex:
                    {
                        HandleCommandForceMeasurementsResetIndex();
                        break;
                    }

                // Signal selector byte and flag byte, returning 4.
                case commandGroupForceMeasurements.EnableFilter:
                    {
                        FilteredSignal signal = (FilteredSignal)data[i++];
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandForceMeasurementsEnableFilter(signal, enable);
                        break;
                    }

                // Carries both coefficient lists in one message, and both are sized by the single
                // order value. With order = 3, the index moves from 2 to 3 (signal), 5 (type), 9
                // (order), 33 (three numerator doubles), 37 (four-byte field) and 61 (three
                // denominator doubles). The case returns 61.
                case commandGroupForceMeasurements.SetFilterCoefficients:
                    {
                        FilteredSignal signal = (FilteredSignal)data[i++];
                        // The filter type is sent as a UInt16 and cast, so it takes two bytes.
                        DspFilterDefinedByCoefficientsType type = (DspFilterDefinedByCoefficientsType)TesterBitConverter.ToUInt16(data, i);
                        i += 2;
                        // The order is a signed Int32. A value of zero or below makes both loops
                        // run zero times, so the handler receives two empty lists.
                        int order = TesterBitConverter.ToInt32(data, i);
                        i += 4;

                        var numeratorCoefficients = new System.Collections.Generic.List<double>();
                        for (int k = 0; k < order; k++)
                        {
                            double value = TesterBitConverter.ToDouble(data, i);
                            i += 8;
                            numeratorCoefficients.Add(value);
                        }

                        int dummy2 = TesterBitConverter.ToInt32(data, i);
                        i += 4;

                        // The denominator doubles start four bytes after the last numerator
                        // double. They reuse the numerator's order as their count, so both lists
                        // always have the same length.
                        var denominatorCoefficients = new System.Collections.Generic.List<double>();
                        for (int k = 0; k < order; k++)
                        {
                            double value = TesterBitConverter.ToDouble(data, i);
                            i += 8;
                            denominatorCoefficients.Add(value);
                        }

                        HandleCommandForceMeasurementsSetFilterCoefficient(signal, type, numeratorCoefficients, denominatorCoefficients);
                        break;
                    }

                // Sends only the metadata (signal, type, numerator and denominator orders) and no
                // coefficients. From i = 2 it returns 13.
                case commandGroupForceMeasurements.StartTransmittingFilterCoefficients:
                    {
                        FilteredSignal signal = (FilteredSignal)data[i++];
                        DspFilterDefinedByCoefficientsType type = (DspFilterDefinedByCoefficientsType)TesterBitConverter.ToUInt16(data, i);
                        i += 2;
                        int numeratorOrder = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        int denominatorOrder = TesterBitConverter.ToInt32(data, i);
                        i += 4;

                        HandleCommandForceMeasurementsStartTransmittingFilterCoefficients(signal, type, numeratorOrder, denominatorOrder);
                        break;
                    }

                // The loop count comes from size, not order. Both values are passed on to the
                // handler. With size = 2 the index moves from 2 to 6, 10 and then 26, which is
                // returned.
                case commandGroupForceMeasurements.SendingFilterNumeratorCoefficients:
                    {
                        int numeratorOrder = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        int numeratorSize = TesterBitConverter.ToInt32(data, i);
                        i += 4;

                        var numeratorCoefficients = new System.Collections.Generic.List<double>();
                        for (int k = 0; k < numeratorSize; k++)
                        {
                            double value = TesterBitConverter.ToDouble(data, i);
                            i += 8;
                            numeratorCoefficients.Add(value);
                        }

                        HandleCommandForceMeasurementsSendingFilterNumeratorCoefficients(numeratorCoefficients, numeratorOrder, numeratorSize);
                        break;
                    }

                // Mirrors SendingFilterNumeratorCoefficients: order, then size, then size doubles.
                case commandGroupForceMeasurements.SendingFilterDenominatorCoefficients:
                    {
                        int denominatorOrder = TesterBitConverter.ToInt32(data, i);
                        i += 4;
                        int denominatorSize = TesterBitConverter.ToInt32(data, i);
                        i += 4;

                        var denominatorCoefficients = new System.Collections.Generic.List<double>();
                        for (int k = 0; k < denominatorSize; k++)
                        {
                            double value = TesterBitConverter.ToDouble(data, i);
                            i += 8;
                            denominatorCoefficients.Add(value);
                        }

                        HandleCommandForceMeasurementsSendingFilterDenominatorCoefficients(denominatorCoefficients, denominatorOrder, denominatorSize);
                        break;
                    }

                case commandGroupForceMeasurements.EndTransmittingFilterCoefficients:
                    {
                        // nothing more to read

                        HandleCommandForceMeasurementsEndTransmittingFilterCoefficients();
                        break;
                    }

                // One double gain, returning 10.
                case commandGroupForceMeasurements.SetNullTrackingFeedbackGain:
                    {
                        double gain = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandForceMeasurementsSetNullTrackingFeedbackGain(gain);
                        break;
                    }

                // A single flag byte, returning 3.
                case commandGroupForceMeasurements.EnableNullTrackingMovingAverage:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandForceMeasurementsEnableNullTrackingMovingAverage(enable);
                        break;
                    }

                // A single signal selector byte, returning 3.
                case commandGroupForceMeasurements.PrimeFilter:
                    {
                        FilteredSignal signal = (FilteredSignal)data[i++];

                        HandleCommandForceMeasurementsPrimeFilter(signal);
                        break;
                    }

                // A double followed by a flag byte, returning 11.
                case commandGroupForceMeasurements.SetNullTrackingMargin:
                    {
                        double margin = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        bool abortTest = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandForceMeasurementsSetNullTrackingMargin(margin, abortTest);
                        break;
                    }

                // A flag byte followed by a double, returning 11.
                case commandGroupForceMeasurements.EnableLiftDetection:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;
                        double threshold = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandForceMeasurementsEnableLiftDetection(enable, threshold);
                        break;
                    }

                // A flag byte and a double limit, returning 11.
                case commandGroupForceMeasurements.EnableNonDestructiveADCCounts:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;
                        double forceLimit = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandForceMeasurementsEnableNonDestructiveADCCounts(enable, forceLimit);
                        break;
                    }

                // Flag, double limit, then a second flag: from i = 2 the index moves to 3, 11 and
                // 12.
                case commandGroupForceMeasurements.EnableFallbackADCCounts:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;
                        double forceLimit = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        bool hardFallback = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleCommandForceMeasurementsEnableFallbackADCCounts(enable, forceLimit, hardFallback);
                        break;
                    }

                case commandGroupForceMeasurements.Flush:
                    {
                        // nothing more to read

                        HandleCommandForceMeasurementsFlush();
                        break;
                    }

                // Four doubles with no selector byte, returning 34, the same layout as the motion
                // group's SetPidParams.
                case commandGroupForceMeasurements.NonDestructivePidSetParams:
                    {
                        double proportional = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double integral = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double derivative = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double offset = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleForceMeasurementsNonDestructivePidSetParams(proportional, integral, derivative, offset);
                        break;
                    }

                // Flag, setpoint, sample interval and clamp flag: from i = 2 the index moves to 3,
                // 11, 19 and 20.
                case commandGroupForceMeasurements.NonDestructivePidEnableADCCounts:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;
                        double setpoint = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double sampleInterval = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        bool clampToLimits = TesterBitConverter.ToBoolean(data, i);
                        i += 1;

                        HandleForceMeasurementsNonDestructivePidEnable(enable, setpoint, sampleInterval, clampToLimits);
                        break;
                    }

                // Flag followed by four doubles: from i = 2 the index moves to 3, 11, 19, 27 and
                // 35.
                case commandGroupForceMeasurements.EnableLiftDetectionExtended:
                    {
                        bool enable = TesterBitConverter.ToBoolean(data, i);
                        i += 1;
                        double threshold = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double startThreshold = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double settleTime = TesterBitConverter.ToDouble(data, i);
                        i += 8;
                        double deadTime = TesterBitConverter.ToDouble(data, i);
                        i += 8;

                        HandleCommandForceMeasurementsEnableLiftDetectionExtended(enable, threshold, startThreshold, settleTime, deadTime);
                        break;
                    }

                // No operands follow the command byte, so 2 is returned.
                case commandGroupForceMeasurements.StopMeasurementGracefully:
                    {
                        HandleCommandStopMeasurementGracefully();
                        break;
                    }

                // An unknown force command is reported the same way as in the other two parsers,
                // and the index jumps to the end of the buffer.
                default:
                    Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}({command}): N.Y.I.");

                    // send generic event with error code
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    i = data.Length;
                    break;
            }

            // Index one past the last operand read, or data.Length for an unknown command.
            return i;
        }
        #endregion
    }
}
