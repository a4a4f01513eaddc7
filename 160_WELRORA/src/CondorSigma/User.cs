/*
 * Represents an application user: a name, two cultures (Culture and UICulture), an operator level,
 * password bytes, a joystick speed level and a UnitSettings instance. Setters raise
 * property-changed notifications only on real changes, and the operator level also writes a trace
 * line. Users are loaded through FromFile, FromXml and ReadXml, which accept the current layout,
 * where unit elements sit directly inside the user element as WriteXml writes them, as well as
 * older elements that are mapped or skipped. Equality, hashing and SyncUserSettings cover the
 * name, cultures, joystick level and unit settings, but not the password or operator level.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public class User : SimpleINotifyPropertyChangedImplementation, IUser, IXmlSerializable, IEquatable<User>
    {
        public string Name { get; set; }

        //The following two strings do NOT log when changed
        //But they do log when activated
        public CultureInfo _Culture = null;
        [XmlIgnore]
        public CultureInfo Culture
        {
            get
            {
                return this._Culture;
            }
            set
            {
                // CultureInfo does not overload ==, so this compares references. Assigning a
                // different instance for the same culture still raises the notification.
                if (_Culture != value)
                {
                    _Culture = value;
                    this.OnPropertyChanged("Culture");
                }
            }
        }

        public CultureInfo _uiCulture = null;
        [XmlIgnore]
        public CultureInfo UICulture
        {
            get
            {
                return this._uiCulture;
            }
            set
            {
                if (_uiCulture != value)
                {
                    // Uses the same reference check and notification as Culture.
                    _uiCulture = value;
                    this.OnPropertyChanged("UICulture");
                }
            }
        }

        /// <summary>
        /// Gets the administration levels of the user.
        /// Set the level to 'Operator' to return to user mode.
        /// </summary>
        private EnOperatorLevel _level;
        public EnOperatorLevel OperatorLevel
        {
            get
            {
                return this._level;
            }
            set
            {
                if (this._level != value)
                {
                    this._level = value;
                    this.OnPropertyChanged("OperatorLevel");
                    // After the notification a trace line is written with the name and the new
                    // level, such as "User 'op1' is a(n) Supervisor". A null name leaves the
                    // quotes empty.
                    Trace.WriteLine(
                        String.Format("User '{0}' is a(n) {1}",
                        this.Name, value));
                }
            }
        }

        //Password
        private byte[] _password = null;

        public byte[] Password
        {
            get
            {
                return this._password;
            }
            set
            {
                // Notifies only on a real change: null to null is ignored, and two arrays with the
                // same bytes count as equal even when they are different instances. The array
                // passed in is stored as is, so the caller's later changes to it show through this
                // property.
                if (value == null)
                {
                    if (this._password == null)
                    {
                        return;
                    }
                }
                else
                {
                    if (this._password != null && value.SequenceEqual(this._password))
                    {
                        return;
                    }
                }
                this._password = value;
                this.OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// The constructor creates this, but SyncUserSettings sets it to null when the source has
        /// none. GetHashCode and WriteXml skip it in that case.
        /// </summary>
        public UnitSettings UserUnitSettings { get; set; }

        /// <summary>
        /// Starts at Full. ReadXml maps the older disabled flag onto Disabled or Full.
        /// </summary>
        private OperatorJoystickSpeedLevel _joystickControlLevel = OperatorJoystickSpeedLevel.Full;

        public OperatorJoystickSpeedLevel JoystickSpeedLevel
        {
            get
            {
                return this._joystickControlLevel;
            }
            set
            {
                if (this._joystickControlLevel != value)
                {
                    this._joystickControlLevel = value;
                    this.OnPropertyChanged("JoystickSpeedLevel");
                }
            }
        }

        #region ************** constructors ********************
        /// <summary>
        /// Both cultures are built from the invariant culture's name, and unit settings start from
        /// UnitSettings' own defaults. OperatorLevel and Password keep their default values.
        /// </summary>
        public User()
        {
            this.Culture = CultureInfo.CreateSpecificCulture(CultureInfo.InvariantCulture.Name);
            this.UICulture = CultureInfo.CreateSpecificCulture(CultureInfo.InvariantCulture.Name);
            this.UserUnitSettings = new UnitSettings();
        }
        #endregion ************** constructors ********************


        #region ************** IEquatable right ********************
        /// <summary>
        /// Compares the name, the cultures through Utils.Equals, the unit settings and the joystick
        /// level, stopping at the first difference. OperatorLevel and Password play no part.
        /// </summary>
        public bool Equals(User other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            if (this.Name != other.Name)
            {
                return false;
            }
            if (!Utils.Equals(this.Culture, other.Culture))
            {
                return false;
            }
            if (!Utils.Equals(this.UICulture, other.UICulture))
            {
                return false;
            }
            if (!this.UserUnitSettings.Equals(other.UserUnitSettings))
            {
                return false;
            }
            if (this.JoystickSpeedLevel != other.JoystickSpeedLevel)
            {
                return false;
            }
            return true;
        }
        public override bool Equals(Object other)
        {
            // The type test also rejects null, so Equals(null) returns false before the typed
            // overload is reached.
            if (!(other is User))
            {
                return false;
            }
            return this.Equals((User)other);
        }
        /// <summary>
        /// Takes the XOR of the same members Equals compares, skipping any that are null. With
        /// everything null, only the joystick level's hash remains.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (this.Name != null)
            {
                hash ^= this.Name.GetHashCode();
            }
            if (this.Culture != null)
            {
                hash ^= this.Culture.GetHashCode();
            }
            if (this.UICulture != null)
            {
                hash ^= this.UICulture.GetHashCode();
            }
            if (this.UserUnitSettings != null)
            {
                hash ^= this.UserUnitSettings.GetHashCode();
            }
            hash ^= this.JoystickSpeedLevel.GetHashCode();
            return hash;
        }
        #endregion ************** IEquatable right ********************

        /// <summary>
        /// Shows only the name, such as "Name: op1"; a null name gives "Name: ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder strB = new StringBuilder();
            strB.AppendFormat("Name: {0}", this.Name);
            return strB.ToString();
        }

        public bool IsDeveloper
        {
            get
            {
                // The result is true only when the domain name matches one of three fixed values
                // or the user name matches a fourth, and in addition the lower-cased user name
                // equals one fixed name.
                if (Environment.UserDomainName == "WELRORA" ||Environment.UserDomainName == "DEVDOMAIN1" || Environment.UserDomainName == "DEVDOMAIN2" || Environment.UserName == "DESKTOP-DEV0001")
                {
                    if (Environment.UserName.ToLower() == "devuser")
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// True only for the name "welrora" in any letter case combined with the Developer level,
        /// which ReadXml never sets.
        /// </summary>
        public bool IsWELRORAUser
        {
            get
            {
                if ((String.Compare(this.Name, "welrora", ignoreCase: true) == 0) && (this.OperatorLevel == EnOperatorLevel.DeveloperWelrora))
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsEngineer
        {
            get
            {
                // These checks compare enum values numerically, so they depend on the declared
                // order of EnOperatorLevel. A user counts as Engineer, Supervisor or Operator when
                // the level is at or above that value.
                return (this.OperatorLevel >= EnOperatorLevel.Engineer);
            }
        }

        public bool IsSupervisor
        {
            get
            {
                return (this.OperatorLevel >= EnOperatorLevel.Supervisor);
            }
        }

        public bool IsOperator
        {
            get
            {
                return (this.OperatorLevel >= EnOperatorLevel.Operator);
            }
        }

        /// <summary>
        /// Copies the name, cultures, joystick level and unit settings from another user through
        /// the setters, so notifications fire for changed values. Password and OperatorLevel stay
        /// as they are. A null source unit setting sets this one to null; otherwise flags and all
        /// are synced into the existing instance, which must then be non-null.
        /// </summary>
        public void SyncUserSettings(User user)
        {
            this.Culture = user.Culture;
            this.Name = user.Name;
            this.UICulture = user.UICulture;
            this.JoystickSpeedLevel = user.JoystickSpeedLevel;
            UnitSettings unitSettings = user.UserUnitSettings;
            if (unitSettings == null)
            {
                this.UserUnitSettings = null;
            }
            else
            {
                this.UserUnitSettings.SyncUnitSettings(unitSettings);
            }
        }

        
        #region IXmlSerializable members (from WELRORA.SigmaInterfaces.Users)
        /// <summary>
        /// ReadXml stops at an end element with this name. WriteXml writes only the inner elements,
        /// so any wrapping element comes from the caller or serializer.
        /// </summary>
        internal const string GenericRootElementName = "User";

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Walks every node from the reader's current position, applying known element names and
        /// ignoring the rest, until an end element named User or the end of input. Values go
        /// through the setters, so notifications fire for changes.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nodeName = reader.Name;
                        switch (nodeName)
                        {
                            case "Name":
                                this.Name = reader.ReadString();
                                break;
                            case "OperatorLevel":
                                //No more support for OperatorLevel
                                reader.ReadString();
                                break;
                            case "UserRights":
                                // Only skipped up to its end element; the old rights are not
                                // used any more.
                                if (!reader.IsEmptyElement)
                                {
                                    int depth = reader.Depth;
                                    while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)) { }
                                }
                                break;
                            case "Culture":
                                string cultureString = reader.ReadString();
                                // The CultureInfo constructor throws CultureNotFoundException for
                                // a name it does not know, which ends the read.
                                this.Culture = new CultureInfo(cultureString);
                                break;
                            case "UICulture":
                                this.UICulture = new CultureInfo(reader.ReadString());
                                break;
                            case "UserUnitSettings":
                                // Replaces the current unit settings and lets the new instance
                                // read from the same reader. That nested read returns only at an
                                // end element named UnitSettings or at the end of input, and this
                                // loop then continues from there.
                                this.UserUnitSettings = new UnitSettings();
                                this.UserUnitSettings.ReadXml(reader);
                                break;
                            case "Password":
                                // ReadString leaves the reader on the end tag, so the next read
                                // starts after the Password element.
                                this.Password = Convert.FromBase64String(reader.ReadString());
                                break;
                            case "JoystickControlDisabledForUser":
                                // Older files store a disabled flag: true maps to Disabled and
                                // false to Full. When both this element and JoystickSpeedLevel
                                // occur, whichever comes later wins.
                                if(bool.Parse(reader.ReadString()))
                                {
                                    this.JoystickSpeedLevel = OperatorJoystickSpeedLevel.Disabled;
                                }
                                else
                                {
                                    this.JoystickSpeedLevel = OperatorJoystickSpeedLevel.Full;
                                }
                                break;
                            case "JoystickSpeedLevel":
                                this.JoystickSpeedLevel = (OperatorJoystickSpeedLevel)Enum.Parse(typeof(OperatorJoystickSpeedLevel), reader.ReadString());
                                break;
                            case "PreferredAngleUnit":
                                // Unit elements written inline by WriteXml land here and go into
                                // the existing UserUnitSettings, without the quantity reset that
                                // UnitSettings.ReadXml performs first.
                                this.UserUnitSettings.PreferredAngleUnit = (EnAngleUnit)Enum.Parse(typeof(EnAngleUnit), reader.ReadString());
                                break;
                            case "PreferredEnergyUnit":
                                this.UserUnitSettings.PreferredEnergyUnit = (EnEnergyUnit)Enum.Parse(typeof(EnEnergyUnit), reader.ReadString());
                                break;
                            case "PreferredForceUnit":
                                this.UserUnitSettings.PreferredForceUnit = BackwardCompatibleParsers.s2EnForceUnit(reader.ReadString());
                                break;
                            case "PreferredLengthUnit":
                                this.UserUnitSettings.PreferredLengthUnit = (EnLengthUnit)Enum.Parse(typeof(EnLengthUnit), reader.ReadString());
                                break;
                            case "PreferredTemperatureUnit":
                                this.UserUnitSettings.PreferredTemperatureUnit = BackwardCompatibleParsers.s2TemperatureUnit(reader.ReadString());
                                break;
                            case "PreferredTimeUnit":
                                this.UserUnitSettings.PreferredTimeUnit = (EnTimeUnit)Enum.Parse(typeof(EnTimeUnit), reader.ReadString());
                                break;
                            case "PreferredMassUnit":
                                this.UserUnitSettings.PreferredMassUnit = BackwardCompatibleParsers.s2EnMassUnit(reader.ReadString());
                                break;
                            case "EnableAutoRangingAngle":
                                this.UserUnitSettings.EnableAutoRangingAngle = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingEnergy":
                                this.UserUnitSettings.EnableAutoRangingEnergy = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingForce":
                                this.UserUnitSettings.EnableAutoRangingForce = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingLength":
                                this.UserUnitSettings.EnableAutoRangingLength = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingMass":
                                this.UserUnitSettings.EnableAutoRangingMass = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingTemperature":
                                this.UserUnitSettings.EnableAutoRangingTemperature = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnableAutoRangingTime":
                                this.UserUnitSettings.EnableAutoRangingTime = Boolean.Parse(reader.ReadString());
                                break;
                            case "EnergyQuantity":
                                this.UserUnitSettings.EnergyQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                            case "ForceQuantity":
                                this.UserUnitSettings.ForceQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                            case "LengthQuantity":
                                this.UserUnitSettings.LengthQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                            case "MassQuantity":
                                this.UserUnitSettings.MassQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                            case "TimeQuantity":
                                this.UserUnitSettings.TimeQuantity = (EnUnitQuantity)Enum.Parse(typeof(EnUnitQuantity), reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == User.GenericRootElementName)
                        {
                            return;
                        }
                        break;
                }
            } // while(reader.Read())
        }
        /// <summary>
        /// Writes Name only when it is set, then JoystickSpeedLevel, the culture names, the unit
        /// settings inline without a wrapper element, and the password as Base64. OperatorLevel is
        /// not written, so reading the output back leaves it at the constructor's default.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (this.Name != null)
            {
                writer.WriteElementString("Name", this.Name.ToString());
            }
            //Removed support for OperatorLevel writing
            //JoystickDisabled obsolete - write JoystickSpeedLevel instead
            writer.WriteElementString("JoystickSpeedLevel", this.JoystickSpeedLevel.ToString());
            if (this.Culture != null)
            {
                // CultureInfo.ToString returns the culture name, which the CultureInfo constructor
                // in ReadXml accepts back.
                writer.WriteElementString("Culture", this.Culture.ToString());
            }
            if (this.UICulture != null)
            {
                writer.WriteElementString("UICulture", this.UICulture.ToString());
            }
            if (this.UserUnitSettings != null)
            {
                this.UserUnitSettings.WriteXml(writer);
            }
            if (this.Password != null)
            {
                writer.WriteElementString("Password", Convert.ToBase64String(this.Password));
            }
        }
        #endregion IXmlSerializable members (from WELRORA.SigmaInterfaces.Users)

        /// <summary>
        /// Throws SharedClassesException when the file is missing. Otherwise the reader is disposed
        /// once the user is built, even if reading throws.
        /// </summary>
        public static User FromFile(String pathName)
        {
            if (!File.Exists(pathName))
            {
                throw new SharedClassesException(String.Format("Cannot open '{0}'", pathName),
                    SharedClassesApplicationErrors.UsersCannotOpenFile);
            }
            using (XmlReader reader = XmlReader.Create(pathName))
            {
                return FromXml(reader);
            }
        }

        /// <summary>
        /// The reader is still at its start, so ReadXml's loop begins at the document's first node.
        /// The root start element is not one of the names ReadXml matches, so it is passed over.
        /// </summary>
        private static User FromXml(XmlReader reader)
        {
            User user = new User();
            user.ReadXml(reader);
            return user;
        }


    }
}
