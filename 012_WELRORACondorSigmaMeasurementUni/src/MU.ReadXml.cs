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
using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SensorAssemblies;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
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
                    XmlUtils.HandleUnhandledElement(reader, iElementName, GetType(), false);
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

    #endregion  // XML

    #region Public MUP125 Protocol functions
    #endregion  // Public MUP125 Protocol functions
  }
}
