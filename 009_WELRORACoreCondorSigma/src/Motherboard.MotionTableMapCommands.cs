/*
 * Builds and sends binary commands for the board's motion and joystick command groups: linear-axis
 * properties, acceleration limits, feed-forward, PID and settling gains, XY table maps, segment
 * and reference positions, position monitoring, climate correction, calibration runs and simulated
 * button presses. Most methods follow one pattern: log the call, optionally gate on firmware
 * version with CheckSoftwareVersion and return early if it fails, then build a byte list (group
 * byte, command byte, often an axis byte, then parameters converted by TesterBitConverter) and
 * pass it to SendData. The enable-map methods set XYTableMapEnabled, and
 * SendCommandMotionStartCalibrationRun reads that flag and refuses to start while it is set.
 * Table-map values go out through separate start, per-cell and stop commands; the caller must call
 * them in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.Packaging;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using static System.FormattableString;

namespace WELRORA.CoreCondorSigma
{
  public partial class Motherboard : SimpleINotifyPropertyChangedImplementation, IDataSender, IPluggableDevice, IBasicPluggableDeviceClass, IDeviceWithCommandsForFlashingEeprom, IXmlSerializableConfiguration, INameProvider, IXmlSerializable, IEquatable<Motherboard>, ISensorController, INotifyPropertyChanged, IClampingProvider, IDisposable
  {
    /// <summary>
    /// Sends the full linear-axis setup for one axis with no firmware-version gate. Values go out
    /// in SI units (m/s, m, m per revolution); only the log line converts them, e.g. maxSpeed 0.05
    /// logs as 50 mm/s and workAreaMin 0.0123 logs as 12300.0 µm.
    /// </summary>
    void SendCommandMotionSetPropertiesLinear(MotionAxes motionAxis, double maxSpeed/*in m/s*/, double workAreaMin/*in meter*/, double workAreaMax/*in meter*/, MotorType motorType, double meterPerSpindleRevolution/*m/U*/)
    {
      LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0}({1}, {2} [mm/s], workAreaMin: {3:F1} [µm], workAreaMax: {4:F1} [µm], {5}, spindle ratio: {6} [mm/rev])",
                            Utils45.GetNameOfCallingFunction("SendCommandMotionSetPropertiesLinear"),
                            motionAxis,
                            1000.0 * maxSpeed,
                            1000000.0 * workAreaMin,
                            1000000.0 * workAreaMax,
                            motorType,
                            1000.0 * meterPerSpindleRevolution
                           ));

      // The first three bytes are command group, command and axis; the parameters must follow in
      // exactly the order below, because the payload carries no field tags and the receiver reads
      // them by position.
      List<byte> lby = new List<byte>
      {
        (byte)commandGroups.Motion,
        (byte)commandGroupMotion.SetPropertiesLinear,
        (byte)motionAxis
      };
      lby.AddRange(TesterBitConverter.GetBytes(maxSpeed));
      lby.AddRange(TesterBitConverter.GetBytes(workAreaMin));
      lby.AddRange(TesterBitConverter.GetBytes(workAreaMax));
      // The motor type travels as a single byte; the cast keeps only the low 8 bits of the enum
      // value.
      lby.Add((byte)motorType);
      lby.AddRange(TesterBitConverter.GetBytes(meterPerSpindleRevolution));
      SendData(lby);
    }

    /// <summary>
    /// Logging happens before the version check, so a log entry appears even when the command is
    /// then skipped.
    /// </summary>
    internal void SendCommandMotionMaxAccelerationMaxDeceleration(MotionAxes motionAxis, double maxAcceleration/*in m/s²*/, double maxDeceleration/*in m/s²*/)
    {
      LogSend(Utils45.GetNameOfCallingFunction() + FormattableString.Invariant($"({motionAxis}, {nameof(maxAcceleration)}: {1000.0 * maxAcceleration} [mm/s²], {nameof(maxDeceleration)}: {1000.0 * maxDeceleration:F1} [mm/s²])"));

      // When the firmware is older than minimumVersionPidFeedForwardParameters, the method returns
      // without sending anything.
      if (!CheckSoftwareVersion(minimumVersionPidFeedForwardParameters, false, Utils45.GetNameOfCallingFunction()))
      {
        return;
      }

      List<byte> lby = new List<byte>
      {
        (byte)commandGroups.Motion,
        (byte)commandGroupMotion.SetMaxAccelMaxDecel,
        (byte)motionAxis
      };
      // Acceleration first, deceleration second, both in m/s².
      lby.AddRange(TesterBitConverter.GetBytes(maxAcceleration));
      lby.AddRange(TesterBitConverter.GetBytes(maxDeceleration));

      SendData(lby);
    }

    /// <summary>
    /// Sends the encoder calibration factor for one axis as a single value after the axis byte;
    /// there is no version gate and no unit conversion.
    /// </summary>
    void SendCommandMotionApplyEncoderCalibrationFactor(MotionAxes motionAxis, double calibrationFactor)
    {
      LogSend(Invariant($"{Utils45.GetNameOfCallingFunction()}({motionAxis}, {calibrationFactor})"));
      List<byte> lby = new List<byte>
      {
        (byte)commandGroups.Motion,
        (byte)commandGroupMotion.ApplyEncoderCalibrationFactor,
        (byte)motionAxis
      };
      lby.AddRange(TesterBitConverter.GetBytes(calibrationFactor));
      SendData(lby);
    }

    /// <summary>
    /// Sends two dimensionless feed-forward gains for one axis. The payload order is acceleration
    /// gain, then velocity gain.
    /// </summary>
    internal void SendCommandMotionSetFeedForwardParamsPerAxis(MotionAxes motionAxis, double accelerationGain, double velocityGain)
    {
      LogSend(Invariant($"{Utils45.GetNameOfCallingFunction()}(axis: {motionAxis}, {nameof(accelerationGain)}: {accelerationGain} [-], {nameof(velocityGain)}: {velocityGain} [-])"));

      if (!CheckSoftwareVersion(minimumVersionPidFeedForwardParameters, true, Utils45.GetNameOfCallingFunction()))
      {
        return;
      }

      List<byte> lby = new List<byte>
      {
        (byte)commandGroups.Motion,
        (byte)commandGroupMotion.SetFeedForwardParamsPerAxis,
        (byte)motionAxis
      };
      lby.AddRange(TesterBitConverter.GetBytes(accelerationGain));
      lby.AddRange(TesterBitConverter.GetBytes(velocityGain));

      SendData(lby);
    }

    /// <summary>
    /// Sends the four PID values for one axis in the fixed order pGain, iGain, dGain,
    /// errorThreshold. The log labels them kp, ki and kd.
    /// </summary>
    internal void SendCommandMotionSetPidParamsPerAxis(MotionAxes motionAxis, PIDParameters pidParams)
    {
      LogSend(Invariant($"{Utils45.GetNameOfCallingFunction()}(axis: {motionAxis}") +
              Invariant($" kp: {pidParams.pGain}") +
              Invariant($", ki: {pidParams.iGain}") +
              Invariant($", kd: {pidParams.dGain}") +
              Invariant($", {nameof(pidParams.errorThreshold)}: {pidParams.errorThreshold})"));

      // This gate uses minimumVersionGetTimeSinceStartEtc and the two-argument overload, not the
      // feed-forward minimum version used by the neighbouring commands.
      if (!CheckSoftwareVersion(minimumVersionGetTimeSinceStartEtc, Utils45.GetNameOfCallingFunction()))
      {
        return;
      }

      List<byte> lby = new List<byte>
      {
        (byte)commandGroups.Motion,
        (byte)commandGroupMotion.SetPidParamsPerAxis,
        (byte)motionAxis
      };
      lby.AddRange(TesterBitConverter.GetBytes(pidParams.pGain));
      lby.AddRange(TesterBitConverter.GetBytes(pidParams.iGain));
      lby.AddRange(TesterBitConverter.GetBytes(pidParams.dGain));
      lby.AddRange(TesterBitConverter.GetBytes(pidParams.errorThreshold));
      SendData(lby);
    }

    /// <summary>
    /// Sends settling margin, then settling time, for one axis behind the same version gate as the
    /// feed-forward gains.
    /// </summary>
    internal void SendCommandMotionSetSettlingParamsPerAxis(MotionAxes motionAxis, double settlingMargin, double settlingTime)
    {
      LogSend(Invariant($"{Utils45.GetNameOfCallingFunction()}(axis: {motionAxis}, {nameof(settlingMargin)}: {settlingMargin} [-], {nameof(settlingTime)}: {settlingTime} [-])"));

      if (!CheckSoftwareVersion(minimumVersionPidFeedForwardParameters, true, Utils45.GetNameOfCallingFunction()))
      {
        return;
      }

      List<byte> lby = new List<byte>
      {
        (byte)commandGroups.Motion,
        (byte)commandGroupMotion.SetSettlingParamsPerAxis,
        (byte)motionAxis
      };
      lby.AddRange(TesterBitConverter.GetBytes(settlingMargin));
      lby.AddRange(TesterBitConverter.GetBytes(settlingTime));

      SendData(lby);
    }
    /// <summary>
    /// Opens a table-map transfer by announcing its size as two integers, columns then rows. There
    /// is no axis byte and no version check.
    /// </summary>
    public void SendCommandMotionStartTransmissionOfXYTableMapValues(int columns, int rows)
    {
      LogSend(Utils45.GetNameOfCallingFunction() + "(columns: " + columns + ", rows: " + rows + ")");
      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.StartTransmissionOfXYTableMapValues };
      lby.AddRange(TesterBitConverter.GetBytes(columns));
      lby.AddRange(TesterBitConverter.GetBytes(rows));
      SendData(lby);
    }

    /// <summary>
    /// Like the plain start command, but adds a target map index after rows and requires
    /// minimumVersionMultipleAxisXYTableMapEx.
    /// </summary>
    public void SendCommandMotionStartTransmissionOfXYTableMapValuesEx(int columns, int rows, StagePosition stagePositionTo)
    {
      // The index is the numeric value of the StagePosition enum, so the receiver identifies the
      // map by that number.
      UInt32 index = (UInt32)stagePositionTo;
      LogSendSmartWithParams($"{nameof(columns)}: {columns}, {nameof(rows)}: {rows}), {stagePositionTo} ({nameof(index)}: {index})", Utils45.GetNameOfCallingFunction());

      if (!CheckSoftwareVersion(minimumVersionMultipleAxisXYTableMapEx, false, Utils45.GetNameOfCallingFunction()))
        return;

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.StartTransmissionOfXYTableMapValuesEx };
      lby.AddRange(TesterBitConverter.GetBytes(columns));
      lby.AddRange(TesterBitConverter.GetBytes(rows));
      lby.AddRange(TesterBitConverter.GetBytes(index));
      SendData(lby);
    }

    /// <summary>
    /// Sends one cell of the table map. Positions and offsets are in meters; e.g. xPos 0.0015 logs
    /// as 1500.0 µm.
    /// </summary>
    public void SendCommandMotionSetXYTableMapValue(int column, int row, double xPos, double yPos, double xOffset, double yOffset)
    {
      // Logging happens only under verbose tracing, because this command is sent once per cell and
      // a full map would otherwise fill the log.
      if (tsLogTesterCommandsAndEvents.TraceVerbose)
      {
        LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}(column: {1,2}, row: {2,2}, xPos: {3,8:F1} [µm], yPos: {4,8:F1} [µm], offsetX: {5,7:F1} [µm], offsetY: {6,7:F1} [µm])",
                              Utils45.GetNameOfCallingFunction(),
                              column,
                              row,
                              1000000.0 * xPos,
                              1000000.0 * yPos,
                              1000000.0 * xOffset,
                              1000000.0 * yOffset
                             ));
      }
      // The payload is column and row as integers, then xPos, yPos, xOffset and yOffset. It has no
      // axis byte.
      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.SetXYTableMapValue };
      lby.AddRange(TesterBitConverter.GetBytes(column));
      lby.AddRange(TesterBitConverter.GetBytes(row));
      lby.AddRange(TesterBitConverter.GetBytes(xPos));
      lby.AddRange(TesterBitConverter.GetBytes(yPos));
      lby.AddRange(TesterBitConverter.GetBytes(xOffset));
      lby.AddRange(TesterBitConverter.GetBytes(yOffset));
      SendData(lby);
    }

    /// <summary>
    /// Ends a table-map transfer; the command carries only the two header bytes.
    /// </summary>
    public void SendCommandMotionStopTransmissionOfXYTableMapValues()
    {
      LogSend(Utils45.GetNameOfCallingFunction());
      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.StopTransmissionOfXYTableMapValues };
      SendData(lby);
    }

    /// <summary>
    /// Switches the table map on or off and records the new state in XYTableMapEnabled. If the
    /// version check fails, nothing is sent and the flag keeps its old value.
    /// </summary>
    public void SendCommandMotionEnableXYTableMap(bool enable)
    {
      LogSendSmartWithParams($"{nameof(enable)}: {enable}", Utils45.GetNameOfCallingFunction());

      if (!CheckSoftwareVersion(minimumVersionMultipleAxisXYTableMap, false, Utils45.GetNameOfCallingFunction()))
        return;

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.EnableXYTableMap, (byte)(enable ? 1 : 0) };
      SendData(lby);
      // The flag is set after SendData; SendCommandMotionStartCalibrationRun throws while it is
      // true.
      XYTableMapEnabled = enable;
    }

    /// <summary>
    /// Switches a numbered map and then reads the position with updateNowAndWait, so the caller
    /// gets a position read after the map change.
    /// </summary>
    protected Position SendCommandMotionEnableXYTableMapExGetNewPosition(bool enable, StagePosition stagePositionTo)
    {
      SendCommandMotionEnableXYTableMapEx(enable, stagePositionTo);
      return GetPosition(updateNowAndWait: true);
    }

    public void SendCommandMotionEnableXYTableMapEx(bool enable, StagePosition stagePositionTo)
    {
      // ActiveTableMap changes, and a trace line is written, only when the target differs. The
      // update happens before the version check in SendCommandMotionEnableStageCalibrationMapEx,
      // so it takes effect even if that command is later skipped.
      if (ActiveTableMap != stagePositionTo)
      {
        Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}({nameof(enable)}: {enable}, {nameof(stagePositionTo)}: {stagePositionTo})");
        ActiveTableMap = stagePositionTo;
      }

      // Passes the enum's numeric value as the map index.
      SendCommandMotionEnableStageCalibrationMapEx(enable, (UInt32)stagePositionTo);
    }

    /// <summary>
    /// Sends the enable byte followed by the map index. Like the plain enable command, it updates
    /// XYTableMapEnabled only when the version check passes.
    /// </summary>
    private void SendCommandMotionEnableStageCalibrationMapEx(bool enable, UInt32 index)
    {
      LogSendSmartWithParams($"{nameof(enable)}: {enable}, {nameof(index)}: {index}", Utils45.GetNameOfCallingFunction());

      if (!CheckSoftwareVersion(minimumVersionMultipleAxisXYTableMapEx, false, Utils45.GetNameOfCallingFunction()))
        return;

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.EnableStageCalibrationMapEx, (byte)(enable ? 1 : 0) };
      lby.AddRange(TesterBitConverter.GetBytes(index));
      SendData(lby);
      XYTableMapEnabled = enable;
    }

    /// <summary>
    /// Sends a scaling factor for one axis with no version gate.
    /// </summary>
    private void SendCommandMotionApplyLinearStageScalingFactor(MotionAxes motionAxis, double scalingFactor)
    {
      LogSend(Invariant($"{Utils45.GetNameOfCallingFunction()}({motionAxis}, {scalingFactor})"));

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.ApplyLinearStageScalingFactor, (byte)motionAxis };
      lby.AddRange(TesterBitConverter.GetBytes(scalingFactor));
      SendData(lby);
    }

    /// <summary>
    /// Switches the board's debug logging to the PC with a single 1/0 byte.
    /// </summary>
    internal void SendCommandMotionEnableDebugLoggingToPc(bool enable)
    {
      LogSendSmartWithParams($"{nameof(enable)}: {enable}", Utils45.GetNameOfCallingFunction());

      // Debug logging is a command of the motion group.
      if (!CheckSoftwareVersion(minimumVersionEnableDebugLoggingToPc, false, Utils45.GetNameOfCallingFunction()))
      {
        return;
      }

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.EnableDebugLoggingToPc, (byte)(enable ? 1 : 0) };
      SendData(lby);
    }

    /// <summary>
    /// Updates only the work-area limits of one axis, in meters, without resending speed, motor
    /// type or spindle ratio.
    /// </summary>
    internal void SendCommandMotionSetPropertiesLinearWorkArea(MotionAxes motionAxis, double workAreaMin/*in meter*/, double workAreaMax/*in meter*/)
    {
      LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1}, workAreaMin: {2:F1} [µm], workAreaMax: {3,8:F1} [µm])",
                            Utils45.GetNameOfCallingFunction(),
                            motionAxis,
                            1000000.0 * workAreaMin,
                            1000000.0 * workAreaMax));

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.SetPropertiesLinearWorkArea, (byte)motionAxis };
      lby.AddRange(TesterBitConverter.GetBytes(workAreaMin));
      lby.AddRange(TesterBitConverter.GetBytes(workAreaMax));
      SendData(lby);
    }

    /// <summary>
    /// Starts the calibration run for one axis. It throws HomingException while XYTableMapEnabled
    /// is true, so one of the enable methods must first be called with enable false.
    /// </summary>
    void SendCommandMotionStartCalibrationRun(MotionAxes motionAxis)
    {
      LogSend(Utils45.GetNameOfCallingFunction() + "(motionAxis: " + motionAxis + ")");

      // The check comes before progress reporting and sending, so a refused run neither reports
      // progress nor reaches the board.
      if (XYTableMapEnabled)
      {
        string strException = "XY table map should be disabled prior to homing or referencing";

        throw new HomingException(strException);
      }

      UtilsManaged.Utils.ReportProgress($"Calibration run of the {motionAxis}-axis started");
      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.StartCalibrationRun, (byte)motionAxis };
      SendData(lby);
    }

    /// <summary>
    /// Sends one segment for an axis: index, width and position in meters, then two flag bytes (1
    /// or 0). Logging happens only under verbose tracing; e.g. position 0.0021 logs as 2100.0 µm.
    /// </summary>
    void SendCommandMotionSetSegmentPosition(MotionAxes motionAxis, uint index, double width/*in meter*/, double position/*in meter*/, bool blackToWhiteTransition, bool angleFlag)
    {
      if (tsLogTesterCommandsAndEvents.TraceVerbose)
      {
        LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}(motionAxis: {1}, index: {2,2}, width: {3,5} [µm], position: {4,8:F1} [µm], blackToWhiteTransition: {5,5}, angleFlag: {6,5})",
                              Utils45.GetNameOfCallingFunction(),
                              motionAxis,
                              index,
                              1000000.0 * width,
                              1000000.0 * position,
                              blackToWhiteTransition,
                              angleFlag
                             ));
      }
      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.SetSegmentPosition, (byte)motionAxis };
      lby.AddRange(TesterBitConverter.GetBytes(index));
      lby.AddRange(TesterBitConverter.GetBytes(width));
      lby.AddRange(TesterBitConverter.GetBytes(position));
      // The transition flag comes before the angle flag; each takes one byte.
      lby.Add((byte)(blackToWhiteTransition ? 1 : 0));
      lby.Add((byte)(angleFlag ? 1 : 0));
      SendData(lby);
    }

    /// <summary>
    /// Sends the machine reference position in meters; e.g. 0.002 logs as 2000 µm.
    /// </summary>
    internal void SendCommandMotionSetMachineReferencePosition(MotionAxes motionAxis, double position)
    {
      LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}(motionAxis: {1}, position: {2} [µm])",
                            Utils45.GetNameOfCallingFunction(),
                            motionAxis,
                            1000000.0 * position
                           ));

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.SetMachineReferencePosition, (byte)motionAxis };
      lby.AddRange(TesterBitConverter.GetBytes(position));
      SendData(lby);
    }

    /// <summary>
    /// Only issues the request; this method neither waits for nor reads a reply.
    /// </summary>
    void SendCommandMotionGetDriverFirmwareVersion(MotionAxes motionAxis)
    {
      LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1})",
                            Utils45.GetNameOfCallingFunction(),
                            motionAxis
                           ));

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.GetDriverFirmwareVersion, (byte)motionAxis };
      SendData(lby);
    }

    /// <summary>
    /// Requests the driver application ID for an axis and first clears that axis's entry in
    /// versionConfigurationHasBeenChecked.
    /// </summary>
    internal void SendCommandMotionGetDriverApplicationID(MotionAxes motionAxis)
    {
      LogSend(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1})",
                            Utils45.GetNameOfCallingFunction(),
                            motionAxis
                           ));

      List<byte> lby;
      // The array slot is the axis value minus X's value: X gives 0, and an axis one above X gives
      // 1. CheckIndex is called with that slot before it is used as an array index.
      var position0or1 = (byte)motionAxis - (byte)MotionAxes.X;
      CheckIndex(position0or1, motionAxis);
      versionConfigurationHasBeenChecked[position0or1] = false; //Invalidate versionConfigurationHasBeenChecked so the version configuration will be rechecked
      lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.GetDriverApplicationID, (byte)motionAxis };
      SendData(lby);
    }

    /// <summary>
    /// The position data type travels as a single byte after the two header bytes.
    /// </summary>
    internal void SendCommandMotionSetPositionDataType(PositionDataType positionDataType)
    {
      LogSend(Utils45.GetNameOfCallingFunction() + "(" + positionDataType + ")");
      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.SetPositionDataType, (byte)positionDataType };
      SendData(lby);
    }

    /// <summary>
    /// Sends PID values with no axis byte, in the order kp, ki, kd, errorThreshold, behind the same
    /// version gate as the per-axis PID command.
    /// </summary>
    internal void SendCommandMotionSetPidParams(double kp, double ki, double kd, double errorThreshold)
    {
      LogSendSmartWithParams($"p: {kp}, i: {ki}, d: {kd}, {nameof(errorThreshold)}: {errorThreshold}", Utils45.GetNameOfCallingFunction());

      if (!CheckSoftwareVersion(minimumVersionGetTimeSinceStartEtc, Utils45.GetNameOfCallingFunction()))
        return;

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.SetPidParams };
      lby.AddRange(TesterBitConverter.GetBytes(kp));
      lby.AddRange(TesterBitConverter.GetBytes(ki));
      lby.AddRange(TesterBitConverter.GetBytes(kd));
      lby.AddRange(TesterBitConverter.GetBytes(errorThreshold));
      SendData(lby);
    }

    /// <summary>
    /// The payload is the enable byte (1 or 0) followed by the error margin. The margin is sent
    /// even when monitoring is being disabled.
    /// </summary>
    internal void SendCommandMotionEnablePositionMonitoring(bool enable, double errorMargin)
    {
      LogSendSmartWithParams($"{nameof(enable)}: {enable}, {nameof(errorMargin)}: {errorMargin.ToString(CultureInfo.InvariantCulture)}", Utils45.GetNameOfCallingFunction());

      if (!CheckSoftwareVersion(minimumVersionPositionMonitoring, Utils45.GetNameOfCallingFunction()))
        return;

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.EnablePositionMonitoring };
      lby.Add((byte)(enable ? 1 : 0));
      lby.AddRange(TesterBitConverter.GetBytes(errorMargin));
      SendData(lby);
    }

    /// <summary>
    /// Sends two global climate-correction values, temperature0 then humidity0, behind
    /// minimumVersionTemperatureCorrection.
    /// </summary>
    internal void SendCommandMotionClimateCorrectionGlobalValues(double temperature0, double humidity0)
    {
      LogSend(Invariant($"{Utils45.GetNameOfCallingFunction()}({nameof(temperature0)}: {temperature0}, {nameof(humidity0)}: {humidity0})"));

      if (!CheckSoftwareVersion(minimumVersionTemperatureCorrection, Utils45.GetNameOfCallingFunction()))
        return;

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.ClimateCorrectionSetGlobalParameters };
      lby.AddRange(TesterBitConverter.GetBytes(temperature0));
      lby.AddRange(TesterBitConverter.GetBytes(humidity0));
      SendData(lby);
    }

    /// <summary>
    /// The axis comes in by readonly reference; it is still sent as one byte. The five doubles
    /// follow in the order of the parameter list.
    /// </summary>
    internal void SendCommandMotionClimateCorrectionPerAxesValues(in MotionAxes motionAxis, double alphaScalibilityTemperature, double alphaScalibilityHumidity, double alphaOffsetTemperature, double alphaOffsetHumidity, double l0)
    {
      LogSend(Invariant($"{Utils45.GetNameOfCallingFunction()}({motionAxis}, {nameof(alphaScalibilityTemperature)}: {alphaScalibilityTemperature}, {nameof(alphaScalibilityHumidity)}: {alphaScalibilityHumidity}, {nameof(alphaOffsetTemperature)}: {alphaOffsetTemperature}, {nameof(alphaOffsetHumidity)}: {alphaOffsetHumidity}, {nameof(l0)}: {l0}"));

      if (!CheckSoftwareVersion(minimumVersionTemperatureCorrection, Utils45.GetNameOfCallingFunction()))
        return;

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.ClimateCorrectionSetParametersPerAxis, (byte)motionAxis };
      lby.AddRange(TesterBitConverter.GetBytes(alphaScalibilityTemperature));
      lby.AddRange(TesterBitConverter.GetBytes(alphaScalibilityHumidity));
      lby.AddRange(TesterBitConverter.GetBytes(alphaOffsetTemperature));
      lby.AddRange(TesterBitConverter.GetBytes(alphaOffsetHumidity));
      lby.AddRange(TesterBitConverter.GetBytes(l0));
      SendData(lby);
    }

    /// <summary>
    /// Switches climate correction on or off with one 1/0 byte, behind the same version gate as its
    /// parameter commands.
    /// </summary>
    internal void SendCommandMotionClimateCorrectionSwitchOnOrOff(bool isTemperatureCorrectionEnabled)
    {
      LogSendSmartWithParams($"{nameof(isTemperatureCorrectionEnabled)}: {isTemperatureCorrectionEnabled}", Utils45.GetNameOfCallingFunction());

      if (!CheckSoftwareVersion(minimumVersionTemperatureCorrection, Utils45.GetNameOfCallingFunction()))
        return;

      List<byte> lby = new List<byte> { (byte)commandGroups.Motion, (byte)commandGroupMotion.ClimateCorrectionEnable, (byte)(isTemperatureCorrectionEnabled ? 1 : 0) };
      SendData(lby);
    }

    /// <summary>
    /// This command is written as a fixed three-byte array through WriteFile rather than through
    /// SendData like the other commands here.
    /// </summary>
    internal void SendCommandJoysticksCalibrateAll(bool on)
    {
      LogSend(Utils45.GetNameOfCallingFunction() + "(" + on + ")");
      var buff = new byte[] { (byte)commandGroups.Joysticks, (byte)commandGroupJoysticks.CalibrateAll, on ? (byte)1 : (byte)0 };
      WriteFile(buff);
    }

    /// <summary>
    /// The button set is cast to UInt16, so combined buttons travel as one 16-bit value; this
    /// command carries no press or release flag.
    /// </summary>
    void SendCommandJoysticksSimulateButtonPress(JoystickButtons btns)
    {
      LogSend(Utils45.GetNameOfCallingFunction() + "(" + btns + ")");
      List<byte> lby = new List<byte> { (byte)commandGroups.Joysticks, (byte)commandGroupJoysticks.SimulateButtonPress };
      lby.AddRange(TesterBitConverter.GetBytes((UInt16)btns));
      SendData(lby);
    }

    /// <summary>
    /// Unlike the other commands, this one writes no log entry. The byte after the button value is
    /// 1 for press and 0 for release.
    /// </summary>
    void SendCommandJoysticksSimulateButtonPressOrRelease(JoystickButtons btns, bool press)
    {
      List<byte> lby = new List<byte> { (byte)commandGroups.Joysticks, (byte)commandGroupJoysticks.SimulateButtonPressOrRelease };
      lby.AddRange(TesterBitConverter.GetBytes((UInt16)btns));
      lby.Add(press ? (byte)1 : (byte)0);
      SendData(lby);
    }

  }
}
