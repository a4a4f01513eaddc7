using System;
using System.Globalization;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    partial class MU
    {
        #region IXmlSerializable interface  
        public override void ReadXml( XmlReader reader )
        {
            // Each SensorAssembly element, empty or not, takes the next slot; more than
            // MaxNrOfAssemblies elements overflow the array, and that exception is handled per
            // node by the catch below.
            SensorAssembly[] sensorAssemblies = new SensorAssembly[MaxNrOfAssemblies];
            int assemblyIndex = 0;

            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            // Limit to non empty elements
                            if (reader.IsEmptyElement)
                            {
                                // An empty SensorAssembly element still takes up a slot, holding a
                                // default assembly, so later assemblies keep their index.
                                if (reader.Name == "SensorAssembly")
                                {
                                    sensorAssemblies[assemblyIndex++] = new SensorAssembly();
                                }
                                break;
                            }

                            // Get local name of element.
                            string localName = reader.Name;
                            switch (localName)
                            {
                                case "MeasurementUnit":
                                    break;

                                case "SensorAssemblies":
                                    break;


                                case "Name":
                                    Name = reader.ReadString();
                                    break;

                                case "SerialNumber":
                                    SerialNumber = reader.ReadString();
                                    break;

                                case "BuildTime":
                                    DateTime readBuildTime = DateTime.Parse( reader.ReadString(), null,
                                        DateTimeStyles.RoundtripKind );
                                    // During a restore of the machine configuration the build time
                                    // is parsed but kept, so the unit's own value is not
                                    // overwritten; protocol and software versions are handled the
                                    // same way.
                                    if (restoreMachineConfigInProgress == false)
                                    {
// ReSharper disable once RedundantNameQualifier
                                        this.BuildTime = readBuildTime;
                                    }
                                    break;

                                case "ManufacturingDate":
                                    ManufacturingDate = DateTime.Parse( reader.ReadString(), null,
                                        DateTimeStyles.RoundtripKind );
                                    break;

                                case "EnableRotateToSetSensorPositionAfterPark":
                                    EnableRotateToSetSensorPositionAfterPark = Boolean.Parse(reader.ReadString());
                                    break;

                                case "SensorPositionAfterPark":
                                    SensorPositionAfterPark = Int32.Parse(reader.ReadString());
                                    break;

                                case "ProtocolVersion":
                                    string protocolVersion = reader.ReadString();
                                    if (restoreMachineConfigInProgress == false)
                                    {
                                        ProtocolVersionAsString = protocolVersion;
                                    }

                                    break;

                                case "SoftwareVersion":
                                    string softwareVersion = reader.ReadString();
                                    if (restoreMachineConfigInProgress == false)
                                    {
                                        _softwareVersionAsString = softwareVersion;
                                    }

                                    break;

                                case "MonitorTemperature":
                                    MonitorTemperature = Boolean.Parse(reader.ReadString());
                                    break;

                                case "SensorAssembly":
                                    SensorAssembly sensorAssembly = LocalXmlUtilsSensorAssemblies.Read<SensorAssembly>( reader );
                                    // Assemblies stored without front end EEPROM data get a
                                    // default one, so this property is never null after reading.
                                    if (sensorAssembly.FrontEndEeprom == null)
                                    {
                                        sensorAssembly.FrontEndEeprom = SensorAssembly.GetDefaultADCFrontEndEeprom( 4.096, 1 );
                                    }

                                    sensorAssemblies[assemblyIndex++] = sensorAssembly;
                                    break;

                                case "AssemblyVersion":
                                    // On reading we ignore the AssemblyVersion field
                                    reader.ReadString();
                                    break;


                                case "ReferenceSegments":
                                    // The list is emptied when its container element starts, so
                                    // reading replaces the segments instead of adding to them.
                                    ReferenceSegments.Clear();
                                    break;

                                case "ReferenceSegment":
                                    // Parsed with the invariant culture, matching how the writer
                                    // formats it.
                                    ushort id = ushort.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

                                    ReferenceSegments.Add(new MuReferenceSegment(id));
                                    break;


                                case "HysteresisCompensation":
                                    HysteresisCompensation = UInt16.Parse( reader.ReadString(), CultureInfo.InvariantCulture );
                                    break;

                                case "AskConfirmationPriorToSensorSelection":
                                    AskConfirmationPriorToSensorSelection = Boolean.Parse(reader.ReadString());
                                    break;

                                case "HeadRotationPositionDetectFlag":
                                    HeadRotationPositionDetectFlag = (HeadRotationPositionDetectFlag) Enum.Parse( typeof( HeadRotationPositionDetectFlag ), reader.ReadString() );
                                    break;

                                case "HeadRotationBearing":
                                    HeadRotationBearing = (HeadRotationBearing)Enum.Parse(typeof(HeadRotationBearing), reader.ReadString());
                                    break;

                                case "MaxI2tClampCurrent":
                                    MaxI2tClampCurrent = Double.Parse( reader.ReadString(), CultureInfo.InvariantCulture );
                                    break;

                                case "MaintenanceTouchdownSensorElectricalTest1":
                                    MaintenanceTouchdownSensorElectricalTest1.ReadXml( reader);
                                    break;

                                case "MaintenanceTouchdownSensorElectricalTest2":
                                    MaintenanceTouchdownSensorElectricalTest2.ReadXml( reader);
                                    break;
                                
                                case "MaintenanceTouchdownSensorMechanicalTest1":
                                    MaintenanceTouchdownSensorMechanicalTest1.ReadXml( reader);
                                    break;

                                case "MaintenanceTouchdownSensorMechanicalTest2":
                                    MaintenanceTouchdownSensorMechanicalTest2.ReadXml( reader);
                                    break;

                                case "MaintenanceTouchdownSensorMechanicalTest3":
                                    MaintenanceTouchdownSensorMechanicalTest3.ReadXml( reader);
                                    break;

                                case "MonitorTemperatureImpl":
                                    IXmlSerializable ixmls = MonitorTemperatureImpl as IXmlSerializable;
                                    if (ixmls != null)
                                    {
                                        ixmls.ReadXml(reader);
                                    }
                                    else
                                    {
                                        MonitorTemperatureImpl = LocalXmlUtils.Read<IMonitorTemperature>( reader );
                                    }
                                    break;

                                default:
                                    // Unknown elements are passed to the shared handler instead of
                                    // failing the whole read.
                                    XmlUtils.HandleUnhandledElement( reader, localName, GetType() );
                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            // Reading stops at the closing MeasurementUnit element, so the reader
                            // is left there for the caller.
                            if (reader.Name == "MeasurementUnit")
                            {
                                return;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception in one node is handled and the loop carries on with the next
                    // node, so one bad value does not stop the rest of the read.
                    Utils.HandleException( ex );
                }
            }
        }


        public override void WriteXml( XmlWriter writer )
        {
            base.WriteXml( writer );

            if (Name != null)
            {
                writer.WriteElementString("Name", Name);
            }

            if (SerialNumber != null)
            {
                writer.WriteElementString( "SerialNumber", SerialNumber );
            }

            writer.WriteElementString( "ManufacturingDate", ManufacturingDate.ToString("o") );

            // Configuration written for storage in the machine leaves out the build time and
            // versions, matching the reader, which ignores them during a restore.
            if (writeConfigForStorageInMachineInProgress == false)
            {
                writer.WriteElementString("BuildTime", BuildTime.ToString("o"));

                if (ProtocolVersionAsString != null)
                {
                    writer.WriteElementString("ProtocolVersion", ProtocolVersionAsString);
                }
                if (_softwareVersionAsString != null)
                {
                    writer.WriteElementString("SoftwareVersion", _softwareVersionAsString);
                }
            }

            writer.WriteElementString("MonitorTemperature", MonitorTemperature.ToString());
            writer.WriteElementString("EnableRotateToSetSensorPositionAfterPark", EnableRotateToSetSensorPositionAfterPark.ToString());
            writer.WriteElementString("SensorPositionAfterPark", SensorPositionAfterPark.ToString());

            // The rotation settings are written only for heads that have head rotation; when
            // reading, any missing elements leave their properties unchanged.
            if (HasHeadRotation)
            {
                if (ReferenceSegments.IsNullOrEmpty() == false)
                {
                    writer.WriteStartElement("ReferenceSegments");
                    {
                        foreach (MuReferenceSegment rs in ReferenceSegments)
                        {
                            writer.WriteElementString("ReferenceSegment", rs.ToString());
                        }
                    }
                    writer.WriteEndElement();
                }

                writer.WriteElementString("HysteresisCompensation", HysteresisCompensation.ToString());
                writer.WriteElementString("AskConfirmationPriorToSensorSelection", AskConfirmationPriorToSensorSelection.ToString());
                writer.WriteElementString("HeadRotationPositionDetectFlag", HeadRotationPositionDetectFlag.ToString());
                writer.WriteElementString("HeadRotationBearing", HeadRotationBearing.ToString());
                // The "R" format with the invariant culture keeps the exact double value for
                // Double.Parse when reading back.
                writer.WriteElementString("MaxI2tClampCurrent", MaxI2tClampCurrent.ToString("R", CultureInfo.InvariantCulture));
            }

            if (this.MaintenanceTouchdownSensorElectricalTest1 != null)
            {
                writer.WriteStartElement("MaintenanceTouchdownSensorElectricalTest1");
                this.MaintenanceTouchdownSensorElectricalTest1.WriteXml( writer);
                writer.WriteEndElement();
            }
            
            if (this.MaintenanceTouchdownSensorElectricalTest2 != null)
            {
                writer.WriteStartElement("MaintenanceTouchdownSensorElectricalTest2");
                this.MaintenanceTouchdownSensorElectricalTest2.WriteXml( writer);
                writer.WriteEndElement();
            }

            if (this.MaintenanceTouchdownSensorMechanicalTest1 != null)
            {
                writer.WriteStartElement("MaintenanceTouchdownSensorMechanicalTest1");
                this.MaintenanceTouchdownSensorMechanicalTest1.WriteXml( writer);
                writer.WriteEndElement();
            }

            if (this.MaintenanceTouchdownSensorMechanicalTest2 != null)
            {
                writer.WriteStartElement("MaintenanceTouchdownSensorMechanicalTest2");
                this.MaintenanceTouchdownSensorMechanicalTest2.WriteXml( writer);
                writer.WriteEndElement();
            }

            if (this.MaintenanceTouchdownSensorMechanicalTest3 != null)
            {
                writer.WriteStartElement("MaintenanceTouchdownSensorMechanicalTest3");
                this.MaintenanceTouchdownSensorMechanicalTest3.WriteXml( writer);
                writer.WriteEndElement();
            }

            IXmlSerializable ixmls = MonitorTemperatureImpl as IXmlSerializable;
            if (ixmls != null)
            {
                // Written with type information so that the reader can create the implementation
                // when the current one is not IXmlSerializable.
                XmlUtils.XmlWriteWithTypeInfo(writer, "MonitorTemperatureImpl", ixmls);
            }
        }
        #endregion

        public override bool Equals( object other )
        {
            if (ReferenceEquals( other, null ))
            {
                return false;
            }

            // Objects that are not an MU are never equal; otherwise the typed overload decides.
            if (!(other is MU))
            {
                return false;
            }
            return this.Equals( (MU)other );
        }
    }
}
