/*
 * Holds one user's preferred display units and auto-ranging choices for force, energy, length,
 * temperature, time, angle and mass, and applies them to the static unit preset classes. Energy,
 * length, time, force and mass each also carry a fixed unit quantity, which is used when
 * auto-ranging is off, and changing the force or length unit rewrites the matching quantity.
 * ActivateUnitSettings reads the current state and applies it, first without sensor data and then,
 * for force and mass, with it. The same state flows through equality, hashing, copying via
 * SyncUnitSettings and a flat XML form in which WriteXml puts every unit before every quantity, an
 * order ReadXml depends on.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// IXmlSerializable is implemented by hand, so the element names written in WriteXml and
    /// matched in ReadXml must stay in step; User.ReadXml also matches the same names when they
    /// appear directly inside its own element.
    /// </summary>
    public class UnitSettings : IPreferredForceUnitProvider, IXmlSerializable, IEquatable<UnitSettings>
    {
        /// <summary>
        /// ReadXml returns when it reaches an end element with this name; without one it keeps
        /// reading until the reader is exhausted. WriteXml writes no element with this name itself.
        /// </summary>
        public const string GenericRootElementName = "UnitSettings";

        /// <summary>
        /// Starts as Newton. The constructor does not set ForceQuantity, so a new instance keeps
        /// the enum's default value there until a changed force unit, ReadXml or SyncUnitSettings
        /// assigns one.
        /// </summary>
        private EnForceUnit _preferredForceUnit = EnForceUnit.Newton;

        public EnForceUnit PreferredForceUnit
        {
            get
            {
                return _preferredForceUnit;
            }
            set
            {
                // The quantity is rewritten only on a real change, so assigning the current unit
                // again leaves a hand-picked ForceQuantity untouched.
                if (_preferredForceUnit != value)
                {
                    _preferredForceUnit = value;
                    // Newton maps to the newton quantity, and every other force unit maps to
                    // pound-force. For example, switching from Newton to any other unit sets
                    // UnitForcePoundForce, and switching back sets UnitForceNewton.
                    if (_preferredForceUnit == (EnForceUnit.Newton))
                    {
                        ForceQuantity = EnUnitQuantity.UnitForceNewton;
                    }
                    else
                    {
                        ForceQuantity = EnUnitQuantity.UnitForcePoundForce;
                    }
                }
            }
        }

        /// <summary>
        /// This field has no initializer, and neither do the length, time and mass unit fields, so
        /// all four start at their enum's default value.
        /// </summary>
        private EnEnergyUnit _preferredEnergyUnit;

        public EnEnergyUnit PreferredEnergyUnit
        {
            get
            {
                return _preferredEnergyUnit;
            }
            set
            {
                // The change check has no side effect here. Unlike force and length, changing the
                // energy unit leaves EnergyQuantity as it was.
                if (_preferredEnergyUnit != value)
                {
                    _preferredEnergyUnit = value;
                }
            }
        }

        private EnLengthUnit _preferredLengthUnit;

        public EnLengthUnit PreferredLengthUnit
        {
            get
            {
                return _preferredLengthUnit;
            }
            set
            {
                if (_preferredLengthUnit != value)
                {
                    _preferredLengthUnit = value;
                    // This follows the same pattern as force: only a real change rewrites
                    // LengthQuantity. Metre maps to the metre quantity, and any other length unit
                    // maps to inches.
                    if (PreferredLengthUnit == (EnLengthUnit.Metre))
                    {
                        LengthQuantity = EnUnitQuantity.UnitLengthMetre;
                    }
                    else
                    {
                        LengthQuantity = EnUnitQuantity.UnitLengthInches;
                    }
                }
            }
        }

        /// <summary>
        /// Temperature and angle default to Celsius and Degree and have no quantity.
        /// ActivateUnitSettings applies them from the preferred unit alone.
        /// </summary>
        private EnTemperatureUnit _preferredTemperatureUnit = EnTemperatureUnit.Celsius;

        public EnTemperatureUnit PreferredTemperatureUnit
        {
            get
            {
                return _preferredTemperatureUnit;
            }
            set
            {
                if (_preferredTemperatureUnit != value)
                {
                    _preferredTemperatureUnit = value;
                }
            }
        }

        private EnTimeUnit _preferredTimeUnit;

        public EnTimeUnit PreferredTimeUnit
        {
            get
            {
                return _preferredTimeUnit;
            }
            set
            {
                if (_preferredTimeUnit != value)
                {
                    _preferredTimeUnit = value;
                }
            }
        }

        private EnAngleUnit _preferredAngleUnit = EnAngleUnit.Degree;
        public EnAngleUnit PreferredAngleUnit
        {
            get
            {
                return _preferredAngleUnit;
            }
            set
            {
                if (_preferredAngleUnit != value)
                {
                    _preferredAngleUnit = value;
                }
            }
        }

        private EnMassUnit _preferredMassUnit;
        public EnMassUnit PreferredMassUnit
        {
            get
            {
                return _preferredMassUnit;
            }
            set
            {
                // The value is stored without a change check. Nothing else happens on assignment,
                // so the effect is the same as in the other setters.
                _preferredMassUnit = value;
            }
        }

        /// <summary>
        /// There is one flag per dimension. ActivateUnitSettings auto-ranges energy, length, force,
        /// mass or time only when that dimension's flag and the caller's canAutoRange are both
        /// true.
        /// </summary>
        public bool EnableAutoRangingForce { get; set; }
        public bool EnableAutoRangingEnergy { get; set; }
        public bool EnableAutoRangingLength { get; set; }
        public bool EnableAutoRangingTemperature { get; set; }
        public bool EnableAutoRangingTime { get; set; }
        public bool EnableAutoRangingAngle { get; set; }
        public bool EnableAutoRangingMass { get; set; }

        /// <summary>
        /// This is the fixed energy unit used when auto-ranging is off. The quantities below play
        /// the same role for their own dimension.
        /// </summary>
        public EnUnitQuantity EnergyQuantity
        {
            get;
            set;
        }

        public EnUnitQuantity LengthQuantity
        {
            get;
            set;
        }

        public EnUnitQuantity TimeQuantity
        {
            get;
            set;
        }

        public EnUnitQuantity ForceQuantity
        {
            get;
            set;
        }
        /// <summary>
        /// Mass has no setter-driven mapping like force and length, so changing PreferredMassUnit
        /// leaves MassQuantity unchanged.
        /// </summary>
        public EnUnitQuantity MassQuantity
        {
            get;
            set;
        }

        /// <summary>
        /// A new instance auto-ranges only force and mass: every flag is cleared first, then those
        /// two are set. The quantities get joule, metre, gram and second, and ForceQuantity is not
        /// set here.
        /// </summary>
        public UnitSettings()
        {
            this.DisableAutoRanging();
            this.EnableAutoRangingForce = true;
            this.EnableAutoRangingMass = true;

            this.EnergyQuantity = EnUnitQuantity.UnitEnergyJoule;
            this.LengthQuantity = EnUnitQuantity.UnitLengthMetre;
            this.MassQuantity = EnUnitQuantity.UnitMassGram;
            this.TimeQuantity = EnUnitQuantity.UnitTimeSecond;
        }

        /// <summary>
        /// Clears all seven flags. SyncUnitSettings does the same inline when told not to copy the
        /// flags.
        /// </summary>
        public void DisableAutoRanging()
        {
            this.EnableAutoRangingAngle = false;
            this.EnableAutoRangingEnergy = false;
            this.EnableAutoRangingForce = false;
            this.EnableAutoRangingLength = false;
            this.EnableAutoRangingMass = false;
            this.EnableAutoRangingTemperature = false;
            this.EnableAutoRangingTime = false;
        }

        /// <summary>
        /// Builds a new control on each call and hands it this instance together with the caller's
        /// choice about showing auto-range options.
        /// </summary>
        public UIElement GetUnitSettingsUI(bool showAutoRange)
        {
            return new UserControlUnitSettings(this, showAutoRange);
        }

        /// <summary>
        /// Applies the settings in a fixed order. For energy, length, force, mass and time it picks
        /// the auto-range call only when canAutoRange and that dimension's flag are both true, and
        /// otherwise the fixed quantity. For example, with canAutoRange false every one of these
        /// dimensions uses its quantity, whatever the flags say.
        /// </summary>
        public void ActivateUnitSettings(ISensorAssembly sensorAssembly, CultureInfo culture, bool canAutoRange)
        {
            //direct activations that do not require special properties or other settings

            UnitAnglePreset.Set(this.PreferredAngleUnit, culture);
            UnitTemperaturePreset.Set(this.PreferredTemperatureUnit, culture);


            //energy
            if (canAutoRange && this.EnableAutoRangingEnergy)
            {
                UnitEnergyPreset.Set(culture);
            }
            else
            {
                UnitEnergyPreset.SetUnitQuantity(this.PreferredEnergyUnit, this.EnergyQuantity, culture);
            }

            //length
            if (canAutoRange && this.EnableAutoRangingLength)
            {
                // The length auto-range call passes a fixed numeric value alongside the preferred
                // unit; this value is not taken from these settings.
                UnitLengthPreset.SetAutoRange(this.PreferredLengthUnit, 0.0009000000000000001, culture);
            }
            else
            {
                UnitLengthPreset.SetUnitQuantity(this.PreferredLengthUnit, this.LengthQuantity, culture);
            }

            //force
            if (canAutoRange && this.EnableAutoRangingForce)
            {
                // Force and mass are set here without sensor data so that they have a setting even
                // when no sensor is present. The sensor block below sets them again.
                UnitForcePreset.Set(this.PreferredForceUnit, culture);
            }
            else
            {
                UnitForcePreset.Set(this.PreferredForceUnit, this.ForceQuantity, culture);
            }
            //mass
            if (canAutoRange && this.EnableAutoRangingMass)
            {
                // The energy, mass and time auto-range calls here take only the culture, while the
                // length and force calls also take the preferred unit.
                UnitMassPreset.Set(culture);
            }
            else
            {
                UnitMassPreset.SetUnitQuantity(this.PreferredMassUnit, this.MassQuantity, culture);
            }

            //time
            if (canAutoRange && this.EnableAutoRangingTime)
            {
                UnitTimePreset.Set(culture);
            }
            else
            {
                UnitTimePreset.SetUnitQuantity(this.PreferredTimeUnit, this.TimeQuantity, culture);
            }

            //activations that use special settings and sensor data

            if (sensorAssembly != null)
            {
                // Force and mass are applied a second time, now with the assembly's MaxValue, only
                // when both the assembly and its sensor exist. A null assembly or sensor leaves
                // the sensor-free settings from above in place.
                var sensor = sensorAssembly.Sensor;
                if (sensor != null)
                {
                    // This is the span of the sensor's ADC levels. For example, AdcLevelMax 4095
                    // and AdcLevelMin 0 give 4095.
                    int AdcRange = sensor.AdcLevelMax - sensor.AdcLevelMin;
                    if (canAutoRange && this.EnableAutoRangingForce)
                    {
                        // This uses the same canAutoRange and flag test as the first force step,
                        // so the two force calls always take the same branch.
                        UnitForcePreset.SetAutoRange(this.PreferredForceUnit, sensorAssembly.MaxValue, AdcRange, culture);
                    }
                    else
                    {
                        UnitForcePreset.SetUnitQuantity(this.PreferredForceUnit, this.ForceQuantity, sensorAssembly.MaxValue, AdcRange, culture);
                    }
                    //mass
                    if (canAutoRange && this.EnableAutoRangingMass)
                    {
                        UnitMassPreset.SetAutoRange(sensorAssembly.MaxValue, culture);
                    }
                    else
                    {
                        // The manual mass branch repeats the exact call made above; only the
                        // auto-range mass branch uses sensor data.
                        UnitMassPreset.SetUnitQuantity(this.PreferredMassUnit, this.MassQuantity, culture);
                    }
                }
            }
        }

        #region IEquatable
        /// <summary>
        /// Compares the seven preferred units and then the seven flags, returning false at the
        /// first difference. A null argument is unequal.
        /// </summary>
        public bool Equals(UnitSettings other)
        {
            if (other == null)
            {
                return false;
            }
            if (this.PreferredForceUnit != other.PreferredForceUnit)
            {
                return false;
            }
            if (this.PreferredEnergyUnit != other.PreferredEnergyUnit)
            {
                return false;
            }
            if (this.PreferredLengthUnit != other.PreferredLengthUnit)
            {
                return false;
            }
            if (this.PreferredTemperatureUnit != other.PreferredTemperatureUnit)
            {
                return false;
            }
            if (this.PreferredTimeUnit != other.PreferredTimeUnit)
            {
                return false;
            }
            if (this.PreferredAngleUnit != other.PreferredAngleUnit)
            {
                return false;
            }
            if (this.PreferredMassUnit != other.PreferredMassUnit)
            {
                return false;
            }
            if (this.EnableAutoRangingForce != other.EnableAutoRangingForce)
            {
                return false;
            }
            if (this.EnableAutoRangingEnergy != other.EnableAutoRangingEnergy)
            {
                return false;
            }
            if (this.EnableAutoRangingLength != other.EnableAutoRangingLength)
            {
                return false;
            }
            if (this.EnableAutoRangingTemperature != other.EnableAutoRangingTemperature)
            {
                return false;
            }
            if (this.EnableAutoRangingTime != other.EnableAutoRangingTime)
            {
                return false;
            }
            if (this.EnableAutoRangingAngle != other.EnableAutoRangingAngle)
            {
                return false;
            }
            if (this.EnableAutoRangingMass != other.EnableAutoRangingMass)
            {
                return false;
            }
            return true;
        }
        #endregion IEquatable

        /// <summary>
        /// Combines all units, flags and the five quantities with XOR, which ignores the order of
        /// terms. Equal terms cancel: for a new instance the two true flags each hash to 1 and
        /// together add nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash ^= this.PreferredForceUnit.GetHashCode();
            hash ^= this.PreferredEnergyUnit.GetHashCode();
            hash ^= this.PreferredLengthUnit.GetHashCode();
            hash ^= this.PreferredTemperatureUnit.GetHashCode();
            hash ^= this.PreferredTimeUnit.GetHashCode();
            hash ^= this.PreferredAngleUnit.GetHashCode();
            hash ^= this.PreferredMassUnit.GetHashCode();

            hash ^= this.EnableAutoRangingForce.GetHashCode();
            hash ^= this.EnableAutoRangingEnergy.GetHashCode();
            hash ^= this.EnableAutoRangingLength.GetHashCode();
            hash ^= this.EnableAutoRangingTemperature.GetHashCode();
            hash ^= this.EnableAutoRangingTime.GetHashCode();
            hash ^= this.EnableAutoRangingAngle.GetHashCode();
            hash ^= this.EnableAutoRangingMass.GetHashCode();

            hash ^= this.EnergyQuantity.GetHashCode(); ;
            hash ^= this.ForceQuantity.GetHashCode();
            hash ^= this.LengthQuantity.GetHashCode();
            hash ^= this.MassQuantity.GetHashCode();
            hash ^= this.TimeQuantity.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Copies another instance into this one. The argument must not be null, since its members
        /// are read without a check. With syncAutograding false, all seven flags end up false
        /// whatever the source holds.
        /// </summary>
        public void SyncUnitSettings(UnitSettings unitSetting, bool syncAutograding = true)
        {
            if (syncAutograding)
            {
                this.EnableAutoRangingAngle = unitSetting.EnableAutoRangingAngle;
                this.EnableAutoRangingEnergy = unitSetting.EnableAutoRangingEnergy;
                this.EnableAutoRangingForce = unitSetting.EnableAutoRangingForce;
                this.EnableAutoRangingLength = unitSetting.EnableAutoRangingLength;
                this.EnableAutoRangingMass = unitSetting.EnableAutoRangingMass;
                this.EnableAutoRangingTemperature = unitSetting.EnableAutoRangingTemperature;
                this.EnableAutoRangingTime = unitSetting.EnableAutoRangingTime;
            }
            else
            {
                //one user might have quantities that are locked to each other, but as a SharedClasses it has different preferences
                //force them to manual preferences
                this.EnableAutoRangingAngle = false;
                this.EnableAutoRangingEnergy = false;
                this.EnableAutoRangingForce = false;
                this.EnableAutoRangingLength = false;
                this.EnableAutoRangingMass = false;
                this.EnableAutoRangingTemperature = false;
                this.EnableAutoRangingTime = false;
            }

            // The quantities are copied after the preferred units. Setting a changed force or
            // length unit overwrites ForceQuantity or LengthQuantity with the value derived from
            // that unit, so the copied quantity must come last to survive.
            this.PreferredAngleUnit = unitSetting.PreferredAngleUnit;
            this.PreferredEnergyUnit = unitSetting.PreferredEnergyUnit;
            this.PreferredForceUnit = unitSetting.PreferredForceUnit;
            this.PreferredLengthUnit = unitSetting.PreferredLengthUnit;
            this.PreferredMassUnit = unitSetting.PreferredMassUnit;
            this.PreferredTemperatureUnit = unitSetting.PreferredTemperatureUnit;
            this.PreferredTimeUnit = unitSetting.PreferredTimeUnit;
            this.EnergyQuantity = unitSetting.EnergyQuantity;
            this.ForceQuantity = unitSetting.ForceQuantity;
            this.LengthQuantity = unitSetting.LengthQuantity;
            this.MassQuantity = unitSetting.MassQuantity;
            this.TimeQuantity = unitSetting.TimeQuantity;
        }

        #region IXmlSerializable members (from WELRORA.SigmaInterfaces.Users)
        /// <summary>
        /// No schema is supplied, which is the value IXmlSerializable expects from this method.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Resets the five quantities first, so a missing quantity element yields joule, metre,
        /// newton, gram or second. Units and flags that are absent keep their current values. It
        /// then walks every node, applying known element names and ignoring unknown ones.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.EnergyQuantity = EnUnitQuantity.UnitEnergyJoule;
            this.LengthQuantity = EnUnitQuantity.UnitLengthMetre;
            this.ForceQuantity = EnUnitQuantity.UnitForceNewton;
            this.MassQuantity = EnUnitQuantity.UnitMassGram;
            this.TimeQuantity = EnUnitQuantity.UnitTimeSecond;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string elementName = reader.Name;
                        switch (elementName)
                        {
                            case "PreferredAngleUnit":
                                // Enum.Parse and Boolean.Parse throw on text they do not
                                // recognise, which stops the read part way through with the
                                // earlier values already applied.
                                this.PreferredAngleUnit = (EnAngleUnit)Enum.Parse(typeof(EnAngleUnit), reader.ReadString());
                                break;
                            case "PreferredEnergyUnit":
                                this.PreferredEnergyUnit = (EnEnergyUnit)Enum.Parse(typeof(EnEnergyUnit), reader.ReadString());
                                break;
                            case "PreferredForceUnit":
                                // Force, temperature and mass text is converted by
                                // BackwardCompatibleParsers instead of Enum.Parse, so the
                                // spellings those units accept are decided there.
                                this.PreferredForceUnit = BackwardCompatibleParsers.s2EnForceUnit(reader.ReadString());
                                break;
                            case "PreferredLengthUnit":
                                this.PreferredLengthUnit = (EnLengthUnit)Enum.Parse(typeof(EnLengthUnit), reader.ReadString());
                                break;
                            case "PreferredTemperatureUnit":
                                this.PreferredTemperatureUnit = BackwardCompatibleParsers.s2TemperatureUnit(reader.ReadString());
                                break;
                            case "PreferredTimeUnit":
                                this.PreferredTimeUnit = (EnTimeUnit)Enum.Parse(typeof(EnTimeUnit), reader.ReadString());
                                break;
                            case "PreferredMassUnit":
                                this.PreferredMassUnit = BackwardCompatibleParsers.s2EnMassUnit(reader.ReadString());
                                break;
                            case "EnableAutoRangingAngle":
                                this.EnableAutoRangingAngle = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingEnergy":
                                this.EnableAutoRangingEnergy = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingForce":
                                this.EnableAutoRangingForce = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingLength":
                                this.EnableAutoRangingLength = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingMass":
                                this.EnableAutoRangingMass = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingTemperature":
                                this.EnableAutoRangingTemperature = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingTime":
                                this.EnableAutoRangingTime = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnergyQuantity":
                                this.EnergyQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                            // Quantities follow the units in WriteXml's output, so a quantity read
                            // here is not overwritten afterwards by the force or length setter's
                            // automatic mapping.
                            case "ForceQuantity":
                                this.ForceQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                            case "LengthQuantity":
                                this.LengthQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                            case "MassQuantity":
                                this.MassQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                            case "TimeQuantity":
                                this.TimeQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The read stops only at this class's own end element; the end elements of
                        // the value nodes are passed over.
                        if (reader.Name == UnitSettings.GenericRootElementName)
                        {
                            return;
                        }
                        break;
                }
            } // while(reader.Read())
        }
        /// <summary>
        /// Writes flat elements with no wrapper of its own: units first, then flags, then
        /// quantities. Bool and enum values use ToString, which Boolean.Parse and Enum.Parse accept
        /// back.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("PreferredAngleUnit", this.PreferredAngleUnit.ToString());
            writer.WriteElementString("PreferredEnergyUnit", this.PreferredEnergyUnit.ToString());
            writer.WriteElementString("PreferredForceUnit", this.PreferredForceUnit.ToString());
            writer.WriteElementString("PreferredLengthUnit", this.PreferredLengthUnit.ToString());
            writer.WriteElementString("PreferredTemperatureUnit", this.PreferredTemperatureUnit.ToString());
            writer.WriteElementString("PreferredTimeUnit", this.PreferredTimeUnit.ToString());
            writer.WriteElementString("PreferredMassUnit", this.PreferredMassUnit.ToString());
            writer.WriteElementString("EnableAutoRangingAngle", this.EnableAutoRangingAngle.ToString());
            writer.WriteElementString("EnableAutoRangingEnergy", this.EnableAutoRangingEnergy.ToString());
            writer.WriteElementString("EnableAutoRangingForce", this.EnableAutoRangingForce.ToString());
            writer.WriteElementString("EnableAutoRangingLength", this.EnableAutoRangingLength.ToString());
            writer.WriteElementString("EnableAutoRangingMass", this.EnableAutoRangingMass.ToString());
            writer.WriteElementString("EnableAutoRangingTemperature", this.EnableAutoRangingTemperature.ToString());
            writer.WriteElementString("EnableAutoRangingTime", this.EnableAutoRangingTime.ToString());

            writer.WriteElementString("EnergyQuantity", this.EnergyQuantity.ToString());
            writer.WriteElementString("ForceQuantity", this.ForceQuantity.ToString());
            writer.WriteElementString("LengthQuantity", this.LengthQuantity.ToString());
            // TimeQuantity is written before MassQuantity. ReadXml matches quantities by name, so
            // their order among themselves does not matter.
            writer.WriteElementString("TimeQuantity", this.TimeQuantity.ToString());
            writer.WriteElementString("MassQuantity", this.MassQuantity.ToString());
        }

        #endregion IXmlSerializable members (from WELRORA.SigmaInterfaces.Users)
    }
}
