using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

#if CondorVsionPort
using System.Windows;
using WELRORA.FrontEnd;
using WELRORA.Wpf.MVVM;
#else
using System.Windows;
using System.Windows.Controls;
using WELRORA.FrontEnd;
using WELRORA.Wpf.MVVM;
#endif

using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.BaseMeasurementUnit;
using WELRORA.CondorSigma;
using WELRORA.FrontEndExtension;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SensorAssemblies;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using Convert45 = WELRORA.UtilsManaged45.Convert45;
using Directory45 = WELRORA.UtilsManaged45.Directory45;
using Dns = System.Net.Dns;
using Exception = System.Exception;
using FileInfo = System.IO.FileInfo;
using IPAddress = System.Net.IPAddress;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  public sealed partial class MU : CondorSigma.BaseMU, IHasMaintenanceTasks, ILightController, CondorSigma.IMeasurementUnit, IMuCommandParser,
    ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView, IRotatingAxisControl, System.Xml.Serialization.IXmlSerializable,
    IEquatable<MU>, IFrontEndCommunicator, ISelfStorable, ISanityCheckTemperature, IAngleProvider
  {
    #region XML and Design time support
    public override bool Equals(object other)
    {
      if (!(other is MU))
        return false;
      return Equals((MU) other);
    }

    public override void ReadXml(XmlReader reader)
    {
      var sensorAssemblies = new SensorAssembly[MaxNrOfAssemblies];

      uint sensorAssemblyCounter = 0;

      while (reader.Read())
        try
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              if (reader.IsEmptyElement)
              {
                if (reader.Name == "SensorAssembly")
                  sensorAssemblies[sensorAssemblyCounter++] = new SensorAssembly();
              }
              else
              {
                string iElementName = reader.Name;

                switch (iElementName)
                {
                  case "MeasurementUnit":
                  case "SensorAssemblies":
                    // Do nothing
                    break;

                  case "Name":
                    Name = reader.ReadString();
                    break;

                  case "SerialNumber":
                    SerialNumber = reader.ReadString();
                    break;

                  case "BuildTime":
                    var buildTime = DateTime.Parse(reader.ReadString(), null, DateTimeStyles.RoundtripKind);
                    if (!restoreMachineConfigInProgress) // May not use RestoreMachineConfigInProgress() here since
                      // its values is no longer valif in memory
                    {
                      BuildTime = buildTime;
                    }
                    break;

                  case "ManufacturingDate":
                    ManufacturingDate = DateTime.Parse(reader.ReadString(), null, DateTimeStyles.RoundtripKind);
                    break;

                  case "EnableRotateToSetSensorPositionAfterPark":
                    EnableRotateToSetSensorPositionAfterPark = bool.Parse(reader.ReadString());
                    break;

                  case "SensorPositionAfterPark":
                    SensorPositionAfterPark = int.Parse(reader.ReadString());
                    break;

                  case "ProtocolVersion":
                    var protocolVersionAsString = reader.ReadString();
                    if (!restoreMachineConfigInProgress)  // May not use RestoreMachineConfigInProgress() here since its values is no longer valif in memory
                    {
                      ProtocolVersionAsString = protocolVersionAsString;
                    }
                    break;

                  case "SoftwareVersion":
                    var softwareVersionAsString = reader.ReadString();
                    if (!restoreMachineConfigInProgress)  // May not use RestoreMachineConfigInProgress() here since its values is no longer valid in memory
                    {
                      _softwareVersionAsString = softwareVersionAsString;
                    }
                    break;

                  case "MonitorTemperature":
                    MonitorTemperature = bool.Parse(reader.ReadString());
                    break;

                  case "SensorAssembly":
                    var sensorAssembly = LocalXmlUtilsSensorAssemblies.Read<SensorAssembly>(reader);

                    if (sensorAssembly.FrontEndEeprom == null)
                    {
                      sensorAssembly.FrontEndEeprom = SensorAssembly.GetDefaultADCFrontEndEeprom(4.096, 1.0);
                    }
                    sensorAssemblies[sensorAssemblyCounter++] = sensorAssembly;
                    break;

                  case "AssemblyVersion":
                    reader.ReadString();
                    // Do nothing
                    break;

                  case "ReferenceSegments":
                    ReferenceSegments.Clear();
                    break;

                  case "ReferenceSegment":
                    // 5.5
                    var iReferenceSegment = ushort.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    ReferenceSegments.Add(new MuReferenceSegment(iReferenceSegment));
                    break;

                  case "HysteresisCompensation":
                    // 5.4
                    HysteresisCompensation = ushort.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                  case "AskConfirmationPriorToSensorSelection":
                    // 5.7
                    AskConfirmationPriorToSensorSelection = bool.Parse(reader.ReadString());
                    break;

                  case "HeadRotationPositionDetectFlag":
                    HeadRotationPositionDetectFlag = (MeasurementUnitInterface.HeadRotationPositionDetectFlag)Enum.Parse(typeof(MeasurementUnitInterface.HeadRotationPositionDetectFlag), reader.ReadString());
                    break;

                  case "HeadRotationBearing":
                    HeadRotationBearing = (MeasurementUnitInterface.HeadRotationBearing)Enum.Parse(typeof(MeasurementUnitInterface.HeadRotationBearing), reader.ReadString());
                    break;

                  case "MaxI2tClampCurrent":
                    MaxI2tClampCurrent = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;

                  case "MaintenanceTouchdownSensorElectricalTest1":
                    MaintenanceTouchdownSensorElectricalTest1.ReadXml(reader);
                    break;

                  case "MaintenanceTouchdownSensorElectricalTest2":
                    MaintenanceTouchdownSensorElectricalTest2.ReadXml(reader);
                    break;

                  case "MaintenanceTouchdownSensorMechanicalTest1":
                    MaintenanceTouchdownSensorMechanicalTest1.ReadXml(reader);
                    break;

                  case "MaintenanceTouchdownSensorMechanicalTest2":
                    MaintenanceTouchdownSensorMechanicalTest2.ReadXml(reader);
                    break;

                  case "MaintenanceTouchdownSensorMechanicalTest3":
                    MaintenanceTouchdownSensorMechanicalTest3.ReadXml(reader);
                    break;

                  case "MonitorTemperatureImpl":
                    if (MonitorTemperatureImpl is IXmlSerializable serializable)
                    {
                      serializable.ReadXml(reader);
                    }
                    else
                    {
                      MonitorTemperatureImpl = LocalXmlUtils.Read<IMonitorTemperature>(reader);
                    }
                    break;

                  default:
                    XmlUtils.HandleUnhandledElement(reader, iElementName, GetType(), false, ignoreNameSpaces: true);
                    break;
                }
              }
              break;

            case XmlNodeType.EndElement:
              if (reader.Name == "MeasurementUnit")
              {
                return;
              }
              break;

            default:
              // Do nothing
              break;
          }
        }
        catch (Exception ex)
        {
          ex.HandleException(false);
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
      base.WriteXml(writer);

      if (Name != null)
        writer.WriteElementString("Name", Name);

      if (SerialNumber != null)
        writer.WriteElementString("SerialNumber", SerialNumber);

      writer.WriteElementString("ManufacturingDate", ManufacturingDate.ToString("o"));

      if (!writeConfigForStorageInMachineInProgress)
      {
        writer.WriteElementString("BuildTime", BuildTime.ToString("o"));

        if (ProtocolVersionAsString != null)
          writer.WriteElementString("ProtocolVersion", ProtocolVersionAsString);

        if (_softwareVersionAsString != null)
          writer.WriteElementString("SoftwareVersion", _softwareVersionAsString);
      }

      writer.WriteElementString("MonitorTemperature", MonitorTemperature.ToString());

      writer.WriteElementString("EnableRotateToSetSensorPositionAfterPark", EnableRotateToSetSensorPositionAfterPark.ToString());

      writer.WriteElementString("SensorPositionAfterPark", SensorPositionAfterPark.ToString());

      if (HasHeadRotation)
      {
        if (!UtilsManaged.Utils.IsNullOrEmpty(ReferenceSegments)) // May happen during machine config in progress
        {
          writer.WriteStartElement("ReferenceSegments");
          foreach (var iReferenceSegment in ReferenceSegments)
          {
            writer.WriteElementString("ReferenceSegment", iReferenceSegment.ToString());
          }
          writer.WriteEndElement();
        }

        writer.WriteElementString("HysteresisCompensation", HysteresisCompensation.ToString());

        writer.WriteElementString("AskConfirmationPriorToSensorSelection", AskConfirmationPriorToSensorSelection.ToString());

        writer.WriteElementString("HeadRotationPositionDetectFlag", HeadRotationPositionDetectFlag.ToString());

        writer.WriteElementString("HeadRotationBearing", HeadRotationBearing.ToString());

        writer.WriteElementString("MaxI2tClampCurrent", MaxI2tClampCurrent.ToString("R", CultureInfo.InvariantCulture));
      }

      if (MaintenanceTouchdownSensorElectricalTest1 != null)
      {
        writer.WriteStartElement("MaintenanceTouchdownSensorElectricalTest1");
        MaintenanceTouchdownSensorElectricalTest1.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (MaintenanceTouchdownSensorElectricalTest2 != null)
      {
        writer.WriteStartElement("MaintenanceTouchdownSensorElectricalTest2");
        MaintenanceTouchdownSensorElectricalTest2.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (MaintenanceTouchdownSensorMechanicalTest1 != null)
      {
        writer.WriteStartElement("MaintenanceTouchdownSensorMechanicalTest1");
        MaintenanceTouchdownSensorMechanicalTest1.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (MaintenanceTouchdownSensorMechanicalTest2 != null)
      {
        writer.WriteStartElement("MaintenanceTouchdownSensorMechanicalTest2");
        MaintenanceTouchdownSensorMechanicalTest2.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (MaintenanceTouchdownSensorMechanicalTest3 != null)
      {
        writer.WriteStartElement("MaintenanceTouchdownSensorMechanicalTest3");
        MaintenanceTouchdownSensorMechanicalTest3.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (MonitorTemperatureImpl is IXmlSerializable serializable)
      {
        writer.XmlWriteWithTypeInfo("MonitorTemperatureImpl", serializable);
      }
    }
    #endregion  // XML

    #region Public MUP125 Protocol functions
    internal void SendCommandMUMoveAbsPositionRotationalExtendedSync(MuMotionAxes motionAxis, double targetEncoderPositionInDegrees,
      double speedInDegreesPerSec, RotationalDirection rotationalDirection)
    {
      if (AxisP == null)
        return;

      var startEncoderPositionInDegrees = AxisP.EncoderPosition;

      var distanceInDegrees = targetEncoderPositionInDegrees - startEncoderPositionInDegrees;

      if (Utils.AlmostEquals(distanceInDegrees % 360, 0, 0.001))
      {
        Trace.WriteLine("No need to move p-axis");
      }

      if (speedInDegreesPerSec == 0)
      {
        new MeasurementUnitException("Cannot rotate with a speed of 0", ApplicationErrors.CannotRotateWithZeroSpeed).ReportError();
        return;
      }

      if (Math.Abs(speedInDegreesPerSec) > Math.Abs(AxisP.MaxSpeed))
      {
        speedInDegreesPerSec = Math.Sign(speedInDegreesPerSec) * Math.Abs(AxisP.MaxSpeed);
        Trace.WriteLineIf(tsMuPositioningCommands.TraceVerbose, $"Limited rotational speed to {speedInDegreesPerSec:F1} [°/s]"); // Limit le rotationel speed
      }

      var updatedRotationalSpeedInDegreesPerSec = speedInDegreesPerSec;

      var rotationTimeMargin = AxisP.RotationTimeMargin;

      if (slowSpeedModeProvider != null && slowSpeedModeProvider.SlowSpeedModeEnabled)
      {
        updatedRotationalSpeedInDegreesPerSec = slowSpeedModeProvider.LimitRotationalVelocityIfSlowSpeedMode(speedInDegreesPerSec);
        rotationTimeMargin += slowSpeedModeProvider.RotationTimeExtraMargin;
      }

      var timeout = rotationTimeMargin + Math.Abs(distanceInDegrees / updatedRotationalSpeedInDegreesPerSec);

      var stopWatch = new Stopwatch();
      stopWatch.Start();

      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMUMoveAbsPositionRotationalExtended(motionAxis, targetEncoderPositionInDegrees,
        updatedRotationalSpeedInDegreesPerSec, rotationalDirection), nameOfCallingFunction, waitReadyMoveAbsPositionRotational,
        nameof(waitReadyMoveAbsPositionRotational), timeout, tsMuCommunication.TraceVerbose);

      stopWatch.Stop();

      distanceInDegrees = distanceInDegrees % 360;
      Trace.WriteLine($"Rotated from {startEncoderPositionInDegrees.NormateBetween0InclusiveAnd360(),6:F1} [°]"
        + $" to {targetEncoderPositionInDegrees.NormateBetween0InclusiveAnd360(),6:F1} [°]"
        + $" (Encoder positions. Distance = {distanceInDegrees,6:F1} [°])"
        + $"  at {updatedRotationalSpeedInDegreesPerSec,3} [°/s]" +
          $" took {stopWatch.Elapsed.TotalSeconds,6:F2} [s]" +
          $", i.e. the actual speed was {distanceInDegrees / stopWatch.Elapsed.TotalSeconds,8:F2} [°/s]"
      );
    }

    /// <summary>
    /// Rotates the p-axis by a relative distance, either without waiting or waiting for the rotation to finish.
    /// </summary>
    /// <param name="motionAxis">P-axis </param>
    /// <param name="distanceInDegrees"></param>
    /// <param name="speedInDegreesPerSec"></param>
    /// <param name="async">When true, returns right after sending the command</param>
    internal void SendCommandMUMoveRelPositionRotationalSyncAsync(MuMotionAxes motionAxis, double distanceInDegrees,
      double speedInDegreesPerSec, bool async)
    {
      if (AxisP == null)
        return;

      if (Math.Abs(speedInDegreesPerSec) > Math.Abs(AxisP.MaxSpeed))
      {
        speedInDegreesPerSec = Math.Sign(speedInDegreesPerSec) * Math.Abs(AxisP.MaxSpeed);
        Trace.WriteLineIf(tsMuPositioningCommands.TraceVerbose, $"Limited rotational speed to {speedInDegreesPerSec:F1} [°/s]"); // Limit le rotationel speed
      }

      var updatedRotationalSpeedInDegreesPerSec = speedInDegreesPerSec;

      if (slowSpeedModeProvider != null && slowSpeedModeProvider.SlowSpeedModeEnabled)
      {
        updatedRotationalSpeedInDegreesPerSec = slowSpeedModeProvider.LimitRotationalVelocityIfSlowSpeedMode(speedInDegreesPerSec);
      }

      if (async)
      {
        SendCommandMUMoveRelPositionRotational(motionAxis, distanceInDegrees, updatedRotationalSpeedInDegreesPerSec);
      }
      else
      {
        var timeout = 1 + Math.Abs(distanceInDegrees / updatedRotationalSpeedInDegreesPerSec);

        var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

        var stopWatch = new Stopwatch();
        stopWatch.Start();

        SendCommandSync(() => SendCommandMUMoveRelPositionRotational(motionAxis, distanceInDegrees, updatedRotationalSpeedInDegreesPerSec),nameOfCallingFunction, waitReadyMoveAbsPositionRotational,
                 nameof(waitReadyMoveAbsPositionRotational), timeout, tsMuCommunication.TraceVerbose);

        stopWatch.Stop();

        Trace.WriteLine($"Rotating {distanceInDegrees,6:F1} [°] at {updatedRotationalSpeedInDegreesPerSec,3} [°/s] took {stopWatch.Elapsed.TotalSeconds,6:F2} [s]" +
                                                                    $", i.e. the actual speed is {distanceInDegrees / stopWatch.Elapsed.TotalSeconds,7:F1} [°/s]");
      }
    }

    internal void SendCommandMUMoveRelPositionRotationalSync(MuMotionAxes motionAxis, double distanceInDegrees,
      double speedInDegreesPerSec)
    {
      SendCommandMUMoveRelPositionRotationalSyncAsync(motionAxis, distanceInDegrees, speedInDegreesPerSec, false);
    }

    private void SendCommandMUSelectSensorByPositionSync(SensorId sensorId)
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      if (tsMuCommunication.TraceVerbose)
        LogFunctionCall(this, nameOfCallingFunction);

      var waitHandles = new List<EventWaitHandle> { waitReadyReceivedPositionIndexActiveSensor, eventMotionAborted };

      foreach (var resetEvent in waitHandles)
        resetEvent.Reset();

      waitHandles.Add(eventDisposing);

      sensorPosition = SensorId.Unknown;

      SendCommandMUSelectSensorByPosition(sensorId);

      const double timeout = 75;

      var iIndex = WaitHandle.WaitAny(waitHandles.ToArray(), TimeSpan.FromSeconds(timeout));

      switch (iIndex)
      {
        case 0:
        case 1:
          ProcessSensorPosition();
          break;

        case 2:
          throw new DisposingException($@"Disposed when executing {nameof(SendCommandSync)}({nameOfCallingFunction})");

        default:
          if (iIndex == WaitHandle.WaitTimeout)
          {
            throw new ApplicationTimeoutException($"Timeout in {nameOfCallingFunction}, after {timeout:F1} [s]");
          }
          break;
      }

      if (sensorPosition == SensorId.Unknown)
        throw new HeadRotationException($"Rotation to sensor no {SensorIdToEndUserIndex(sensorId)} failed");
    }

    private void SendCommandMUManualSelectSensorSync(SensorId sensorId)
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      waitReadyReceivedPositionIndexActiveSensor.Reset();

      SendCommandSync(() => SendCommandMUManualSelectSensor(sensorId), nameOfCallingFunction, waitReadyReceivedPositionIndexActiveSensor,
                      nameof(waitReadyReceivedPositionIndexActiveSensor), 1.0, tsMuCommunication.TraceVerbose);
    }

    private SensorState SendCommandMURetrieveSensorStateSync(MeasurementUnitInterface.SensorId sensorId)
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMURetrieveSensorState(sensorId), nameOfCallingFunction, waitReadyReceivedSensorState,
                      nameof(waitReadyReceivedSensorState), 2.5, tsMuCommunication.TraceVerbose);

      return SensorStateClasses[(int)sensorId].SensorState;
    }

    private MuEepromState SendCommandMURetrieveSensorEepromStateSync(MeasurementUnitInterface.SensorId sensorId)
    {
      SensorStateClasses[(int)sensorId].MuEepromState = MuEepromState.Executing;

      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMURetrieveSensorEepromState(sensorId), nameOfCallingFunction, waitReadyReceivedEepromState,
                      nameof(waitReadyReceivedEepromState), 1.5, tsMuCommunication.TraceVerbose);

      return SensorStateClasses[(int)sensorId].MuEepromState;
    }

    /// <summary>
    /// Only supported in Non-Atc Sigma systems
    /// </summary>
    internal void SendCommandMUMoveBetweenSensorsPositionSync()
    {
      if (InBetween2Sensors)
      {
        Trace.WriteLine("Already in between 2 sensors");
        return;
      }

      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMUMoveBetweenSensorsPosition(), nameOfCallingFunction, waitReadyGeneric,
                      nameof(waitReadyGeneric), timeoutTimeRotationBetweenToSensors, tsMuCommunication.TraceVerbose);

      if (!InBetween2Sensors)
        throw new MeasurementUnitException("Move between 2 sensors failed", ApplicationErrors.MoveBetween2SensorsFailed);
    }

    /// <summary>
    /// Only supported in Non-Atc Sigma systems
    /// </summary>
    internal void SendCommandMUMoveBackToSensorPositionSync()
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMUMoveBackToSensorPosition(), nameOfCallingFunction, waitReadyGeneric,
                      nameof(waitReadyGeneric), timeoutTimeRotationBetweenToSensors, tsMuCommunication.TraceVerbose);
    }

    public override void SendCommandMUPushEepromDataSync(MuChip muChip)
    {
      var nameOfCallingFunction = $@"{Utils45.GetNameOfCallingFunction()}({muChip})";

      SendCommandSync(() => SendCommandMUPushEepromData(muChip), nameOfCallingFunction, waitReadyPushEepromData,
        nameof(waitReadyPushEepromData), 60, true);

      var iSensorStateClass = SensorStateClassFromMuChip(muChip);

      if (iSensorStateClass != null && iSensorStateClass.MuEepromState != MuEepromState.Idle)
      {
        var iBaseMuException = new BaseMuException($"EepromState {iSensorStateClass.MuEepromState} reported while pushing '{GetUserFriendlyName(muChip)}'", BaseMuApplicationErrors.PushEepromDataFailed);
        iBaseMuException.ErrorSeverity = ErrorSeverity.Fatal;
        throw iBaseMuException;
      }
    }

    public override void SendCommandMUPushSectionEepromDataSync(MuChip muChip, uint destinationAddress, uint n)
    {
      var nameOfCallingFunction = $@"{Utils45.GetNameOfCallingFunction()}({muChip}, {destinationAddress}, {n})";

      SendCommandSync(() => SendCommandMUPushSectionEepromData(muChip, destinationAddress, n), nameOfCallingFunction, waitReadyPushEepromData,
        nameof(waitReadyPushEepromData), 60, true);

      var iSensorStateClass = SensorStateClassFromMuChip(muChip);

      if (iSensorStateClass != null && iSensorStateClass.MuEepromState != MuEepromState.Idle)
      {
        var iBaseMuException = new BaseMuException($"Eeprom state {iSensorStateClass.MuEepromState} reported while pushing section of '{GetUserFriendlyName(muChip)}'", BaseMuApplicationErrors.PushEepromDataFailed);
        iBaseMuException.ErrorSeverity = ErrorSeverity.Fatal;
        throw iBaseMuException;
      }
    }

    internal void SendCommandMURebuildCacheSync(MuChip muChip)
    {
      var nameOfCallingFunction = $@"{Utils45.GetNameOfCallingFunction()}({muChip})";

      SendCommandSync(() => SendCommandMURebuildCache(muChip), nameOfCallingFunction, waitReadyRebuildCache,
        nameof(waitReadyRebuildCache), 60, true);

      var iSensorStateClass = SensorStateClassFromMuChip(muChip);

      if (iSensorStateClass != null && iSensorStateClass.MuEepromState != MuEepromState.Idle)
      {
        var iBaseMuException = new BaseMuException($"Eeprom state {iSensorStateClass.MuEepromState} reported while rebuilding '{GetUserFriendlyName(muChip)}'", BaseMuApplicationErrors.RebuildCacheFailed);
        iBaseMuException.ErrorSeverity = ErrorSeverity.Fatal;
        throw iBaseMuException;
      } 

      Utils.ReportProgress($"The cache for '{GetUserFriendlyName(muChip)}' has been rebuild");

    }

    internal void SendCommandMUHeadRotationStartCalibrationRunSync()
    {
      tooBusy = true;
      try
      {
        var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

        SendCommandMUEnableTouchdownDetection(false);
        
        SendCommandSync(() => SendCommandMUHeadRotationStartCalibrationRun(), nameOfCallingFunction, waitReadyCalibrationRun,
          nameof(waitReadyCalibrationRun), 210, tsMuCommunication.TraceVerbose);
      }
      finally
      {
        tooBusy = false;
      }
    }

    private ushort SendCommandMURetrieveTouchdownSensorADCSync()
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMURetrieveTouchdownSensorADC(), nameOfCallingFunction, waitReadyTouchdownSensorADC, nameof(waitReadyTouchdownSensorADC),
        1, tsMuCommunication.TraceVerbose);
      return _lastSensorOutputADCount;
    }

    private double SendCommandMUGetSensorOutput_AnalogSync(SensorOutput_Ana sensorOutput_Ana)
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMUGetSensorOutput_Analog(sensorOutput_Ana), nameOfCallingFunction, waitReadySensorOutputAnalog,
        nameof(waitReadySensorOutputAnalog), 1.5, tsMuCommunication.TraceVerbose);

      return _lastSensorOutputAnalog;
    }

    private void SendCommandMUGetSensorOutput_AllDigitalSync()
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMUGetSensorOutput_AllDigital(), nameOfCallingFunction, waitReadySensorOutputDigital,
        nameof(waitReadySensorOutputDigital), 1, tsMuCommunication.TraceVerbose);
    }

    private void SendCommandMUGetTestPinSync()
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMUGetTestPin(), nameOfCallingFunction, waitReadyGetTestPin, nameof(waitReadyGetTestPin),
        1, tsMuCommunication.TraceVerbose);
    }

    private int SendCommandMUGetShearHeightClampEncoderCounterSync()
    {
      var nameOfCallingFunction = Utils45.GetNameOfCallingFunction();

      SendCommandSync(() => SendCommandMUGetShearHeightClampEncoderCounter(), nameOfCallingFunction, waitReadyGetShearHeightClampEncoderCounter,
        nameof(waitReadyGetShearHeightClampEncoderCounter), 1, tsMuCommunication.TraceVerbose);
      return ClampEncoderCounter;
    }
    #endregion  // Public MUP125 Protocol functions
  }
}
