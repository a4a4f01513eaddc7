/*
 * Decodes binary command packets for the simulated tester and encodes the generic event packets it
 * sends back. Each Parse method expects the read index at 1 and reads a subcommand byte at
 * data[1]. It then reads that subcommand's fixed-width fields in order with TesterBitConverter,
 * advancing the index by each field's width, and passes the values to a matching HandleCommand
 * method. It returns the index just past what it consumed. Unknown subcommands are traced and
 * answered with a not-implemented event that echoes the first two bytes, and the rest of the
 * buffer is skipped. The Send methods build a byte list that starts with 1 and an event code,
 * append the payload, log the call through LogSend and hand the list to SendData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.TesterInterface;
using System.Diagnostics;



using System.Windows;

using System.Windows.Threading;



using WELRORA.SensorAssemblies;

using System.Xml.Serialization;

using System.Runtime.Serialization.Formatters.Binary;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator, IXmlSerializable, IDisposable, IDataSender
    {

        /// <summary>
        /// Decodes one configuration-group command and returns the index of the first unread byte,
        /// so the caller learns where this command ended. Field widths are fixed per subcommand: a
        /// double takes 8 bytes, a UInt32 4, a UInt16 2, and booleans and enum codes 1 each. For
        /// example, SetSampleFrequency has its subcommand at 1 and a double at 2 to 9, so the
        /// method returns 10.
        /// </summary>
        private int ParseConfigurationCommand(byte[] data, int i)
        {
            // The index must sit just past the group byte. The not-implemented reply below also
            // relies on data[0] and data[1] being the group and the subcommand.
            Trace.Assert(i == 1);

            // The byte is cast without a range check, so a value with no named member still
            // reaches the switch and lands in the default branch.
            var subcommand = (commandGroupConfiguration)data[i++];
            switch (subcommand)
            {
                case commandGroupConfiguration.SubscribeToEvent:
                    var eventGroup = (eventGroupConfiguration)data[i++];
                    
                    // The flag is read at i, but i is not advanced here; the inner switch below
                    // takes the one-byte step.
                    var value = TesterBitConverter.ToBoolean(data, i); 
                    switch (eventGroup)
                    {
                        // Every event group takes this branch, so the subscribe flag always
                        // consumes exactly one byte.
                        default:
                            i++;
                            break;
                    }
                    
                    HandleCommandConfigurationSubscribeToEvent(eventGroup, value);
                    break;
                case commandGroupConfiguration.SendEventOnce:
                    var eventGroup2 = (eventGroupConfiguration)data[i++];
                    
                    HandleCommandConfigurationSendEventOnce(eventGroup2);
                    break;
                case commandGroupConfiguration.Initialize:
                    
                    HandleCommandConfigurationInitialize();
                    break;
                case commandGroupConfiguration.Exiting:
                    
                    HandleCommandConfigurationExiting();
                    break;
                case commandGroupConfiguration.SetSampleFrequency:
                    // The double occupies the 8 bytes after the subcommand, so the index returned
                    // is 10.
                    var sampleFrequency = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandConfigurationSetSampleFrequency(sampleFrequency);
                    break;
                case commandGroupConfiguration.ClearEeprom:
                    var dsp1 = (DspChip)data[i++];
                    
                    HandleCommandConfigurationClearEeprom(dsp1);
                    break;
                case commandGroupConfiguration.GetEepromConfig:
                    var dsp2 = (DspChip)data[i++];
                    
                    HandleCommandConfigurationGetEepromConfig(dsp2);
                    break;
                case commandGroupConfiguration.StoreEepromData:
                    var dsp3 = (DspChip)data[i++];
                    var address3 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    var numberBytes3 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    
                    // The handler gets the buffer and the payload offset rather than a copy, so it
                    // reads the payload in place; afterwards the index skips past it. With i at 11
                    // after the header (1 + 1 + 4 + 4 past the start) and 16 payload bytes, the
                    // method returns 27.
                    HandleCommandConfigurationStoreEepromData(dsp3, address3, numberBytes3, data, i);
                    i += (int)numberBytes3;
                    break;
                case commandGroupConfiguration.RetrieveEepromData:
                    var dsp4 = (DspChip)data[i++];
                    var address4 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    var numberBytes4 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    
                    // Only an address and a count are read here. Unlike StoreEepromData, no
                    // payload follows, so the index returned is 11.
                    HandleCommandConfigurationRetrieveEepromData(dsp4, address4, numberBytes4);
                    break;
                case commandGroupConfiguration.EnableJoystickMapping:
                    var enabled5 = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    
                    HandleCommandConfigurationEnableJoystickMapping(enabled5);
                    break;
                case commandGroupConfiguration.MapJoystick:
                    // The axis, the mapping and the invert flag are one byte each, in that order,
                    // so the index returned is 5.
                    var joystickAxes6 = (JoystickAxes)data[i++];
                    var joystickMapping6 = (JoystickMapping)data[i++];
                    var invert6 = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    
                    HandleCommandConfigurationMapJoystick(joystickAxes6, joystickMapping6, invert6);
                    break;
                case commandGroupConfiguration.Flash:
                    var dsp7 = (DspChip)data[i++];
                    
                    HandleCommandConfigurationFlash(dsp7);
                    break;
                case commandGroupConfiguration.SetFlashImageProgramLocation:
                    var image8 = (FlashImageLocation)data[i++];
                    
                    HandleCommandConfigurationSetFlashImageProgramLocation(image8);
                    break;
                case commandGroupConfiguration.CheckValidityFlashImageLocation:
                    var image9 = (FlashImageLocation)data[i++];
                    
                    HandleCommandConfigurationCheckValidityFlashImageLocation(image9);
                    break;
                case commandGroupConfiguration.RebootDSP:
                    
                    HandleCommandConfigurationRebootDSP();
                    break;
                case commandGroupConfiguration.SwitchProtocolVersion:
                    // Four consecutive UInt16 fields, 8 bytes in all, follow the subcommand, so
                    // the index returned is 10.
                    var major10 = TesterBitConverter.ToUInt16(data, i); i += 2;
                    var minor10 = TesterBitConverter.ToUInt16(data, i); i += 2;
                    var build10 = TesterBitConverter.ToUInt16(data, i); i += 2;
                    var revision10 = TesterBitConverter.ToUInt16(data, i); i += 2;
                    
                    HandleCommandConfigurationSwitchProtocolVersion(major10, minor10, build10, revision10);
                    break;
                case commandGroupConfiguration.InitializeExtended:
                    // The motion control mode is a single byte cast to MotionControl, so the index
                    // returned is 3.
                    var motionControlMode11 = (MotionControl)data[i++];
                    
                    HandleCommandConfigurationInitializeExtended(motionControlMode11);
                    break;
                case commandGroupConfiguration.WorkAreaLimitsProfileParameters:
                    // One axis byte is followed by five doubles. The index goes from 2 to 3 and
                    // then to 43.
                    var target12 = (MotionAxes)data[i++];
                    var acc12 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var speedlimit12 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var packetTime12 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var maxSpeed12 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var maxCurrent12 = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandConfigurationWorkAreaLimitsProfileParameters(target12, acc12, speedlimit12, packetTime12, maxSpeed12, maxCurrent12);
                    break;
                case commandGroupConfiguration.SetMaxVelocityJoystick:
                    var axis13 = (MotionAxes)data[i++];
                    var velocity13 = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandConfigurationSetMaxVelocityJoystick(axis13, velocity13);
                    break;
                case commandGroupConfiguration.SetJoystickMoveSkipVelocities:
                    // The axis byte is followed by two doubles read in order, giving a returned
                    // index of 19.
                    var axis14 = (MotionAxes)data[i++];
                    var velocity114 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var velocity214 = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandConfigurationSetJoystickMoveSkipVelocities(axis14, velocity114, velocity214);
                    break;
                case commandGroupConfiguration.LimitJoystickMoveXYaxesIfZaxisIsInSpeedLimitZone:
                    var enabled15 = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    
                    HandleCommandConfigurationLimitJoystickMoveXYaxisIfZaxisIsInSpeedLimitZone(enabled15);
                    break;
                case commandGroupConfiguration.SetJoystickWorkAreaLimits:
                    var axis16 = (MotionAxes)data[i++];
                    var min16 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var max16 = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandConfigurationSetJoystickWorkAreaLimits(axis16, min16, max16);
                    break;
                // The subcommand is unknown, so its field layout is unknown too. The method traces
                // it, reports the group and the command back to the sender, and sets the index to
                // the buffer end because nothing after it can be located.
                default:
                    Trace.WriteLine(String.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseConfigurationCommand"), subcommand));
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    i = data.Length;
                    break;            
            }

            return i;
        }

        /// <summary>
        /// Uses the same scheme as the configuration parser but handles only the subscribe and
        /// send-once subcommands. Anything else is rejected and consumes the rest of the buffer.
        /// </summary>
        private int ParseMeasurementUnitControlCommand(byte[] data, int i)
        {
            Trace.Assert(i == 1);

            var subcommand = (commandGroupMeasurementUnitControl)data[i++];
            switch (subcommand)
            {
                case commandGroupMeasurementUnitControl.SubscribeToEvent:
                    var eventGroup = (eventGroupMeasurementUnitControl)data[i++];
                    
                    var value = TesterBitConverter.ToBoolean(data, i); 
                    // As in the configuration parser, only the default branch exists, so the flag
                    // always takes one byte and the index returned is 4.
                    switch (eventGroup)
                    {
                        default:
                            i++;
                            break;
                    }
                    
                    HandleCommandMeasurementUnitControlSubscribeToEvent(eventGroup, value);
                    break;
                case commandGroupMeasurementUnitControl.SendEventOnce:
                    var eventGroup2 = (eventGroupMeasurementUnitControl)data[i++];
                    
                    HandleCommandMeasurementUnitControlSendEventOnce(eventGroup2);
                    break;
                default:
                    Trace.WriteLine(String.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseMeasurementUnitControlCommand"), subcommand));
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    i = data.Length;
                    break;            
            }

            return i;
        }

        /// <summary>
        /// Decodes ADC-group commands. Every case starts with a one-byte channel code, cast without
        /// a range check, followed by fixed-width numeric fields.
        /// </summary>
        private int ParseADCCommand(byte[] data, int i)
        {
            Trace.Assert(i == 1);

            var subcommand = (commandGroupADC)data[i++];
            switch (subcommand)
            {
                case commandGroupADC.NullSensorTimed:
                    var adcchannel9 = (EnumADCChannels)data[i++];
                    // The time and value doubles follow the channel, so the index returned is 19.
                    var time9 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var value9 = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandADCNullSensorTimed(adcchannel9, time9, value9);
                    break;
                case commandGroupADC.NullSensor:
                    var adcchannel10 = (EnumADCChannels)data[i++];
                    
                    HandleCommandADCNullSensor(adcchannel10);
                    break;
                case commandGroupADC.SetCalibrationParameters:
                    var adcchannel11 = (EnumADCChannels)data[i++];
                    // Four doubles follow the channel in the order gain, offset, then the second
                    // and third coefficients, giving a returned index of 35.
                    var gain11 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var offset11 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var coeff2_11 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var coeff3_11 = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandADCSetCalibrationParameters(adcchannel11, gain11, offset11, coeff2_11, coeff3_11);
                    break;
                case commandGroupADC.SetCalibrationSegmentParameters:
                    var adcchannel14 = (EnumADCChannels)data[i++];
                    // After the channel come a UInt16 segment number, two Int32 values and four
                    // doubles. That is 2 + 8 + 32 = 42 bytes, so the index goes from 3 to 45.
                    var segmentnumber14 = TesterBitConverter.ToUInt16(data, i); i += 2;
                    var adc14 = TesterBitConverter.ToInt32(data, i); i += 4;
                    var dac14 = TesterBitConverter.ToInt32(data, i); i += 4;
                    var gain14 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var offset14 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var coeff2_14 = TesterBitConverter.ToDouble(data, i); i += 8;
                    var coeff3_14 = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandADCSetCalibrationSegmentParameters(adcchannel14, segmentnumber14, adc14, dac14, gain14, offset14, coeff2_14, coeff3_14);
                    break;
                case commandGroupADC.UndoNullSensor:
                    var adcchannel12 = (EnumADCChannels)data[i++];
                    
                    HandleCommandADCUndoNullSensor(adcchannel12);
                    break;
                case commandGroupADC.SetSensorOverloadLimits:
                    var adcchannel13 = (EnumADCChannels)data[i++];
                    // Two Int32 limits are followed by a one-byte enable flag, so the index
                    // returned is 12.
                    var undervoltage13 = TesterBitConverter.ToInt32(data, i); i += 4;
                    var overvoltage13 = TesterBitConverter.ToInt32(data, i); i += 4;
                    var enabled13 = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    
                    HandleCommandADCSetSensorOverloadLimits(adcchannel13, undervoltage13, overvoltage13, enabled13);
                    break;
                default:
                    Trace.WriteLine(String.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseADCCommand"), subcommand));
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    i = data.Length;
                    break;            
            }

            return i;
        }

        /// <summary>
        /// Unlike the configuration, measurement-unit and ADC parsers, this one traces every
        /// subcommand it receives, not only unknown ones.
        /// </summary>
        private int ParseMUAndMotionCommand(byte[] data, int i)
        {
            
            Trace.Assert(i == 1);

            var subcommand = (commandGroupMUAndMotion)data[i++];
            Trace.WriteLine(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction("ParseMUAndMotionCommand"), subcommand));

            switch (subcommand)
            {
                case commandGroupMUAndMotion.MoveRelPositionRotationalWithConcentricityCorrection:
                    // Four doubles are read in the order x, y, c, velocity, so the index returned
                    // is 34.
                    var xDistance = TesterBitConverter.ToDouble(data, i); i += 8;
                    var yDistance = TesterBitConverter.ToDouble(data, i); i += 8;
                    var cDistance = TesterBitConverter.ToDouble(data, i); i += 8;
                    var velocity = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandMUAndMotionMoveRelPositionRotationalWithConcentricityCorrection(xDistance, yDistance, cDistance, velocity);
                    break;
                case commandGroupMUAndMotion.SetRotationalVelocityCorrectionFactor:
                    var factor = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandMUAndMotionSetRotationalVelocityCorrectionFactor(factor);
                    break;
                // This subcommand carries no fields, so the index returned is 2.
                case commandGroupMUAndMotion.GetRotationalVelocityCorrectionFactor:
                    
                    HandleCommandMUAndMotionGetRotationalVelocityCorrectionFactor();
                    break;
                case commandGroupMUAndMotion.PrepareConcentricityCorrectionCalibration:
                    var enabled = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    
                    HandleCommandMUAndMotionPrepareConcentricityCorrectionCalibration(enabled);
                    break;
                default:
                    Trace.WriteLine(String.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseMUAndMotionCommand"), subcommand));
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    i = data.Length;
                    break;            
            }

            return i;
        }

        /// <summary>
        /// Decodes commands that report the state of an external motion platform. Like the motion
        /// parser above, it traces every subcommand before dispatching it.
        /// </summary>
        private int ParseExternalMotionPlatformCommand(byte[] data, int i)
        {            
            Trace.Assert(i == 1);

            var subcommand = (commandGroupExternalMotionPlatform)data[i++];
            Trace.WriteLine(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction("ParseExternalMotionPlatformCommand"), subcommand));

            switch (subcommand)
            {
                case commandGroupExternalMotionPlatform.PositionUpdate:
                    // One axis byte and a double follow the subcommand, so the index returned is
                    // 11.
                    var axis = (MotionAxes)data[i++];
                    var position = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandExternalMotionPlatformPositionUpdate(axis, position);
                    break;
                case commandGroupExternalMotionPlatform.InPosition:
                    var axes = (MotionAxes)data[i++];
                    
                    HandleCommandExternalMotionPlatformInPosition(axes);
                    break;
                case commandGroupExternalMotionPlatform.HomingReady:
                    var axes2 = (MotionAxes)data[i++];
                    
                    HandleCommandExternalMotionPlatformHomingReady(axes2);
                    break;
                case commandGroupExternalMotionPlatform.Touchdown:
                    var axes3 = (MotionAxes)data[i++];
                    // The axis byte is followed by a one-byte touched flag, so the index returned
                    // is 4.
                    var touched = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    
                    HandleCommandExternalMotionPlatformTouchdown(axes3, touched);
                    break;
                case commandGroupExternalMotionPlatform.JoystickMappingEnabled:
                    var enabled = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    
                    HandleCommandExternalMotionPlatformJoystickMappingEnabled(enabled);
                    break;
                default:
                    Trace.WriteLine(String.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseExternalMotionPlatformCommand"), subcommand));
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    i = data.Length;
                    break;            
            }

            return i;
        }

        /// <summary>
        /// Decodes test-group commands, including variable-length bulk transfers whose payload size
        /// comes from the packet itself.
        /// </summary>
        private int ParseTestCommand(byte[] data, int i)
        {
            
            Trace.Assert(i == 1);

            var subcommand = (commandGroupTest)data[i++];
            Trace.WriteLine(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction("ParseTestCommand"), subcommand));

            switch (subcommand)
            {
                case commandGroupTest.SubscribeToEvent:
                    var eventGroup = (eventGroupTest)data[i++];
                    
                    var value = TesterBitConverter.ToBoolean(data, i); 
                    // Only the default branch exists, so the subscribe flag always consumes one
                    // byte.
                    switch (eventGroup)
                    {
                        default:
                            i++;
                            break;
                    }

                    HandleCommandTestSubscribeToEvent(eventGroup, value);
                    break;
                case commandGroupTest.SendEventOnce:
                    var eventGroup2 = (eventGroupTest)data[i++];
                    
                    HandleCommandTestSendEventOnce(eventGroup2);
                    break;
                case commandGroupTest.SetSampleInterval:
                    // The sample interval is a UInt32, so the index returned is 6.
                    var sampleInterval = TesterBitConverter.ToUInt32(data, i); i += 4;
                    
                    HandleCommandTestSetSampleInterval(sampleInterval);
                    break;
                case commandGroupTest.StartSampling:
                    
                    HandleCommandTestStartSampling();
                    break;
                case commandGroupTest.StopSampling:
                    
                    HandleCommandTestStopSampling();
                    break;
                case commandGroupTest.ReadAdcValues:
                    
                    HandleCommandTestReadAdcValues();
                    break;
                case commandGroupTest.ConfigDriver:
                    var axes = (MotionAxes)data[i++];
                    
                    HandleCommandTestConfigDriver(axes);
                    break;
                case commandGroupTest.SendDebugValuesOnce:
                    
                    HandleCommandTestSendDebugValuesOnce();
                    break;
                case commandGroupTest.SendNoiseInjectionGain:
                    var gain = TesterBitConverter.ToDouble(data, i); i += 8;
                    
                    HandleCommandTestSendNoiseInjectionGain(gain);
                    break;
                case commandGroupTest.EnableCloseLoop:
                    var enabled = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    
                    HandleCommandTestEnableCloseLoop(enabled);
                    break;
                case commandGroupTest.ExecuteTest:
                    var testType = (TestTypes)data[i++];
                    
                    HandleCommandTestExecuteTest(testType);
                    break;
                case commandGroupTest.EnableModule:
                    // The flag comes before the module code here, the reverse of the
                    // code-then-flag order used in Touchdown and MapJoystick.
                    var enabled6 = TesterBitConverter.ToBoolean(data, i); 
                    i++;
                    var moduleType6 = (ModuleTypes)data[i++];
                    
                    HandleCommandTestEnableModule(enabled6, moduleType6);
                    break;
                
                case commandGroupTest.BulkDataToDsp:
                    var numBytes = TesterBitConverter.ToUInt32(data, i); i += 4;
                    
                    // The handler receives the whole buffer, including the header already read,
                    // and the index jumps to the end. Any bytes after the count are therefore
                    // treated as belonging to this command.
                    HandleCommandTestBulkDataToDsp(numBytes, data);
                    i = data.Length;
                    break;
                case commandGroupTest.BulkEchoData:
                    // A type id and a byte count, each a UInt32, precede the payload.
                    var typeId254 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    var numBytes254 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    // Checks that the declared payload fits in what remains. The i > data.Length
                    // test must run first: if it were true, data.Length - i would be negative, and
                    // the cast to UInt32 would turn it into a huge value that passes the second
                    // test. With 20 bytes, i is 10 here; a count of 8 passes and takes bytes 10 to
                    // 17, while a count of 11 throws.
                    if (i > data.Length || numBytes254 > (UInt32)(data.Length - i))
                    {
                        throw new ArgumentException("Payload length exceeds the received data.", "data");
                    }
                    // The payload is copied into its own array, so the handler gets exactly the
                    // declared bytes rather than the whole buffer.
                    var parameters254 = new byte[numBytes254];
                    Array.Copy(data, i, parameters254, 0, numBytes254);
                    i += (int)numBytes254;
                    
                    HandleCommandTestBulkEchoData(typeId254, parameters254);
                    break;
                case commandGroupTest.BulkDataFromDsp:
                    // Only a data type and a byte count are read, and no payload follows, so the
                    // index returned is 10.
                    var bulkdatatype82 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    var numberBytes82 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    
                    HandleCommandTestBulkDataFromDsp(bulkdatatype82, numberBytes82);
                    break;
                case commandGroupTest.ControlEchoData:
                    var controlMode82 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    var numBytes83 = TesterBitConverter.ToUInt32(data, i); i += 4;
                    // Performs the same bounds check and copy as BulkEchoData, with the control
                    // mode taking the place of the type id.
                    if (i > data.Length || numBytes83 > (UInt32)(data.Length - i))
                    {
                        throw new ArgumentException("Payload length exceeds the received data.", "data");
                    }
                    var parameters83 = new byte[numBytes83];
                    Array.Copy(data, i, parameters83, 0, numBytes83);
                    i += (int)numBytes83;
                    
                    HandleCommandTestControlEchoData(controlMode82, parameters83);
                    break;
                default:
                    Trace.WriteLine(String.Format("{0}({1}): N.Y.I.", Utils45.GetNameOfCallingFunction("ParseTestCommand"), subcommand));
                    SendGenericEventCommandNotImplemented(data[0], data[1]);
                    i = data.Length;
                    break;            
            }

            return i;
        }

        #region Send-related Methods

        /// <summary>
        /// Wraps one double as the parameter block of a generic message event. The receiver finds
        /// the length prefix followed by the value's bytes.
        /// </summary>
        private void SendMessageOneDouble(MessageTypes msgType, errorEnums error, double value, string msg)
        {
            var o = new List<byte>();
            o.AddRange(TesterBitConverter.GetBytes(value));
            SendGenericEventMessage(msgType, error, o.ToArray(), msg);
        }

        /// <summary>
        /// Works like SendMessageOneDouble but carries an Int32 value as the parameter block.
        /// </summary>
        private void SendMessageOneInteger(MessageTypes msgType, errorEnums error, Int32 value, string msg)
        {
            var o = new List<byte>();
            o.AddRange(TesterBitConverter.GetBytes(value));
            SendGenericEventMessage(msgType, error, o.ToArray(), msg);
        }

        /// <summary>
        /// Sends a message event without parameters; SendGenericEventMessage then writes a
        /// parameter count of 0.
        /// </summary>
        private void SendMessage(MessageTypes msgType, errorEnums error, string msg)
        {
            this.SendGenericEventMessage(msgType, error, null, msg);
        }

        private void SendGenericEventErrorOccurred(errorEnums error, string msg)
        {
            LogSend(String.Format("{0}({1}, '{2}')", Utils45.GetNameOfCallingFunction("SendGenericEventErrorOccurred"), error, msg));

            // Error event layout: 1, 1, the error code as a UInt32, then the message bytes from
            // TesterBitConverter. No separate length is written before the text, so how the
            // receiver finds its end depends on the converter's string encoding.
            var o = new List<byte> { 1, 1 };
            o.AddRange(TesterBitConverter.GetBytes((UInt32)error));
            o.AddRange(TesterBitConverter.GetBytes(msg));            
            SendData(o);
        }

        private void SendGenericEventMessage(MessageTypes msgType, errorEnums error, byte[] parameters, string msg)
        {
            LogSend(String.Format("{0}({1}, {2}, {3})", Utils45.GetNameOfCallingFunction("SendGenericEventMessage"), msgType, error, msg));

            // Message event layout: 1, 2, the message type byte, the error code as a UInt32, the
            // parameter count as an Int32, the parameter bytes, and then the text. A null
            // parameters array is sent as a count of 0 with no bytes, the same as an empty array.
            var o = new List<byte> { 1, 2, (byte)msgType };
            o.AddRange(TesterBitConverter.GetBytes((UInt32)error));
            o.AddRange(TesterBitConverter.GetBytes((parameters != null) ? parameters.Length : 0));
            if (parameters != null)
            {
                o.AddRange(parameters);
            }
            o.AddRange(TesterBitConverter.GetBytes(msg));
            SendData(o);
        }

        private void SendGenericEventCommandNotImplemented(byte commandGroup, byte command)
        {
            LogSend(String.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction("SendGenericEventCommandNotImplemented"), commandGroup, command));

            // Reply for rejected commands: 1, 4 and the two bytes that identify the command. The
            // parsers pass data[0] and data[1], so the sender sees its own group and subcommand
            // echoed back.
            var o = new List<byte> { 1, 4, commandGroup, command };
            SendData(o);
        }

        private void SendGenericEventExternalTrigger(UInt32 sampleIndex, UInt16 triggerSourceIndex)
        {
            LogSend(String.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction("SendGenericEventExternalTrigger"), sampleIndex, triggerSourceIndex));

            // Trigger event layout: 1, 6, the sample index as a UInt32, then the trigger source
            // index as a UInt16.
            var o = new List<byte> { 1, 6 };
            o.AddRange(TesterBitConverter.GetBytes(sampleIndex));
            o.AddRange(TesterBitConverter.GetBytes(triggerSourceIndex));
            SendData(o);
        }

        private void SendGenericEventUserData(UInt32 userdata)
        {
            // The log shows the value in hexadecimal with at least four digits, while the packet
            // carries the full UInt32 after the bytes 1 and 7.
            LogSend(String.Format("{0}({1:X4})", Utils45.GetNameOfCallingFunction("SendGenericEventUserData"), userdata));

            var o = new List<byte> { 1, 7 };
            o.AddRange(TesterBitConverter.GetBytes(userdata));
            SendData(o);
        }

        private void SendGenericEventLight(double brightness)
        {
            LogSend(String.Format("{0}({1})", Utils45.GetNameOfCallingFunction("SendGenericEventLight"), brightness));

            // Light event layout: 1, 10, then the brightness as a double.
            var o = new List<byte> { 1, 10 };
            o.AddRange(TesterBitConverter.GetBytes(brightness));
            SendData(o);
        }

        private void SendGenericEventSetLed(byte index, bool on)
        {
            LogSend(String.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction("SendGenericEventSetLed"), index, on));

            // A fixed four-byte packet: 1, 11, the LED index, and the state encoded as 1 for on
            // and 0 for off.
            var o = new List<byte> { 1, 11, index, (on) ? (byte)1 : (byte)0 };
            SendData(o);
        }

        private void SendGenericEventTemperature(TemperatureSensorId temperatureSensorId, double temperature)
        {
            // Logged with the invariant culture so the temperature always uses a period as its
            // decimal separator, whatever the machine's settings.
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2} [°C])", Utils45.GetNameOfCallingFunction("SendGenericEventTemperature"), temperatureSensorId, temperature));

            // Temperature event layout: 1, 13, the sensor id cast to a byte, then the temperature
            // as a double.
            var o = new List<byte> { 1, 13, (byte)temperatureSensorId };
            o.AddRange(TesterBitConverter.GetBytes(temperature));
            SendData(o);
        }

        private void SendGenericEventExternalInput(GPIN_port gpIn_port, bool state)
        {
            LogSend(string.Format(CultureInfo.InvariantCulture, "{0}({1}, {2})", Utils45.GetNameOfCallingFunction("SendGenericEventExternalInput"), gpIn_port, state));
            // A fixed four-byte packet: 1, 16, the port cast to a byte, and the state as 1 or 0.
            var o = new List<byte> { 1, 16, (byte)gpIn_port, (state) ? (byte)1 : (byte)0 };
            SendData(o);
        }
        #endregion
    }
}
