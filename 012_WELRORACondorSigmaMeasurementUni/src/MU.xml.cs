/*
 * Writes the unit's settings as XML elements after the base class's own output, and provides an
 * object Equals that forwards to a typed overload. Build time and versions are left out while
 * writeConfigForStorageInMachineInProgress is set. Head-rotation settings appear only when
 * HasHeadRotation is true. Optional nested objects are written only when present.
 */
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

        public override void WriteXml( XmlWriter writer )
        {
            // The base elements come first, so a reader must expect them before this class's
            // elements.
            base.WriteXml( writer );

            if (Name != null)
            {
                // Null strings are omitted entirely rather than written as empty elements.
                writer.WriteElementString("Name", Name);
            }

            if (SerialNumber != null)
            {
                writer.WriteElementString( "SerialNumber", SerialNumber );
            }

            // The round-trip "o" format keeps full precision and any offset, so the value reads
            // back exactly.
            writer.WriteElementString( "ManufacturingDate", ManufacturingDate.ToString("o") );

            // During a write meant for storage in the machine, build time and version strings are
            // not written.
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

            // Booleans and enums use ToString, which writes names such as True or enum member
            // names.
            writer.WriteElementString("MonitorTemperature", MonitorTemperature.ToString());
            writer.WriteElementString("EnableRotateToSetSensorPositionAfterPark", EnableRotateToSetSensorPositionAfterPark.ToString());
            writer.WriteElementString("SensorPositionAfterPark", SensorPositionAfterPark.ToString());

            if (HasHeadRotation)
            {
                // A null or empty list writes no ReferenceSegments wrapper at all.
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
                // "R" with the invariant culture writes a round-trippable number with a dot
                // decimal separator, whatever the machine's locale.
                writer.WriteElementString("MaxI2tClampCurrent", MaxI2tClampCurrent.ToString("R", CultureInfo.InvariantCulture));
            }

            // Each maintenance test gets its own wrapper element and writes its content inside it;
            // absent tests leave no element.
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

            // Only implementations that support IXmlSerializable are written, with type
            // information so the concrete type can be recreated on read; any other implementation
            // is skipped silently.
            IXmlSerializable ixmls = MonitorTemperatureImpl as IXmlSerializable;
            if (ixmls != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, "MonitorTemperatureImpl", ixmls);
            }
        }
        #endregion

        public override bool Equals( object other )
        {
            // Null and objects of another type are unequal; an MU is passed on to the typed Equals
            // overload.
            if (ReferenceEquals( other, null ))
            {
                return false;
            }

            if (!(other is MU))
            {
                return false;
            }
            return this.Equals( (MU)other );
        }
    }
}
