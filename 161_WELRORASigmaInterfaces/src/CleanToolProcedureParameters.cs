/*
 * Holds the rotation limits, speed, cycle count and optional up/down move used to clean the tool.
 * Each value is exposed through a property that raises change notification, so bound WPF editors
 * stay in sync. Two editors can be created, one through UserControl and one through GetUserControl
 * with work-area and speed limits, and each is built once and cached. FromXml, ReadXml,
 * ReadXMLElement and WriteXml save and load the six values under their property names, and
 * GetDefault supplies preset sets.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaInterfaces
{
    /******************************************************************************
        Parameters describing how the clean tool is to be rotated by one run of a automation recipe.
    ******************************************************************************/
    public class CleanToolProcedureParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<CleanToolProcedureParameters>
    {
        #region Private Fields
        /******************************************************************************
            The left rotation limit (left = viewed from above; in degrees).

            If NumberOfCycles is not 0: The clean tool will be rotated counterclockwise until *MinPosition is reached.
            Then it will be rotated clockwise until MaxPosition is reached. Then it will be rotated counterclockwise
            until MinPosition is reached again. A single cycle consists of rotating counterclockwise to MinPosition,
            rotating clockwise to MaxPosition and rotating counterclockwise to MinPosition again. If NumberOfCycles is
            more than than one, the cycle will be repeated that many times.

            If NumberOfCycles is 0: Described in NumberOfCycles
        ******************************************************************************/
        private double _minPosition;
        /******************************************************************************
            The right rotation limit (right = viewed from above; in degrees).

            If NumberOfCycles is not 0: Described in MinPosition
            If NumberOfCycles is 0: Described in NumberOfCycles
        ******************************************************************************/
        private double _maxPosition;
        /******************************************************************************
            The speed of rotation of the clean tool (in degree/s).
        ******************************************************************************/
        private double _rotationSpeed;
        /******************************************************************************
            The number of cycles.

            If NumberOfCycles is not 0: Described in MinPosition
            If NumberOfCycles is 0: The clean tool will be rotated clockwise, until MaxPosition is reached, then
                counterclockwise until MinPosition is reached
        ******************************************************************************/
        private int _numberOfCycles;
        /******************************************************************************
            Whether or not to move up and down the clean tool before and after cleaning the tip respectively.
        ******************************************************************************/
        private bool _moveUpDown;
        /******************************************************************************
            The moving distance of the clean tool before and after cleaning the tip.
        ******************************************************************************/
        private double _movingDistance;
        /******************************************************************************
            The UserControl for displaying and editing the parameters set in this class.
        ******************************************************************************/
        private UserControl _userControlCleanToolProcedureParameters;
        /******************************************************************************
            The UserControl for displaying and editing the parameters set in this class.
        ******************************************************************************/
        private UserControl _userControlCleanToolProcedureParametersWithWorkAreaLimitsSet;
        #endregion

        #region Serialization
        /// <summary>
        /// Every property below follows the same pattern: the setter stores the value and raises
        /// PropertyChanged only when it differs. Assigning an equal value therefore causes no
        /// notification and no editor refresh.
        /// </summary>
        public double MinPosition
        {
            get { return _minPosition; }
            set
            {
                if (_minPosition != value)
                {
                    _minPosition = value;
                    // The string must match the property name exactly for bindings in the editor
                    // to pick up the change.
                    OnPropertyChanged("MinPosition");
                }
            }
        }
        public double MaxPosition
        {
            get { return _maxPosition; }
            set
            {
                if (_maxPosition != value)
                {
                    _maxPosition = value;
                    OnPropertyChanged("MaxPosition");
                }
            }
        }
        public double RotationSpeed
        {
            get { return _rotationSpeed; }
            set
            {
                if (_rotationSpeed != value)
                {
                    _rotationSpeed = value;
                    OnPropertyChanged("RotationSpeed");
                }
            }
        }
        /// <summary>
        /// The setter stores any integer unchanged; the field comment gives the meaning of 0 versus
        /// larger counts.
        /// </summary>
        public int NumberOfCycles
        {
            get { return _numberOfCycles; }
            set
            {
                if (_numberOfCycles != value)
                {
                    _numberOfCycles = value;
                    OnPropertyChanged("NumberOfCycles");
                }
            }
        }
        public bool MoveUpDown
        {
            get { return _moveUpDown; }
            set
            {
                if (_moveUpDown != value)
                {
                    _moveUpDown = value;
                    OnPropertyChanged("MoveUpDown");
                }
            }
        }
        public double MovingDistance
        {
            get { return _movingDistance; }
            set
            {
                if (_movingDistance != value)
                {
                    _movingDistance = value;
                    OnPropertyChanged("MovingDistance");
                }
            }
        }

        /// <summary>
        /// Virtual so a derived type can supply another editor; here it returns the control from
        /// UserControlCleanToolProcedureParameters, which has no work-area limits set.
        /// </summary>
        public virtual UserControl UserControl
        {
            get { return UserControlCleanToolProcedureParameters; }
        }
        /******************************************************************************
            The UserControl for displaying and editing the parameters set in this class.
        ******************************************************************************/
        public UserControl UserControlCleanToolProcedureParameters
        {
            get
            {
                // Created on first access with this object as DataContext and reused afterwards.
                // It is a different instance from the one that GetUserControl caches.
                return _userControlCleanToolProcedureParameters ??
                    (_userControlCleanToolProcedureParameters = new UserControlCleanToolProcedureParameters{DataContext = this});
            }
        }
        #endregion

        #region Constructors
        public CleanToolProcedureParameters()
        {
        }
        /// <summary>
        /// Copies all six values through the property setters; other must not be null. Editor
        /// controls are not copied, so the new instance builds its own on demand.
        /// </summary>
        public CleanToolProcedureParameters(CleanToolProcedureParameters other)
        {
            MinPosition = other.MinPosition;
            MaxPosition = other.MaxPosition;
            RotationSpeed = other.RotationSpeed;
            NumberOfCycles = other.NumberOfCycles;
            MoveUpDown = other.MoveUpDown;
            MovingDistance = other.MovingDistance;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Fills a new instance from a reader positioned on the enclosing element. Values absent
        /// from the XML keep their type defaults (0 and false), not the GetDefault presets.
        /// </summary>
        public static CleanToolProcedureParameters FromXml(XmlReader reader)
        {
            CleanToolProcedureParameters result = new CleanToolProcedureParameters();
            result.ReadXml(reader);
            return result;
        }
        public static CleanToolProcedureParameters GetDefault()
        {
            // A full turn from -180 to 180 degrees at 10 degree/s, one cycle and no vertical move.
            // Under the field rules above, that cycle rotates counterclockwise to -180, clockwise
            // to 180 and counterclockwise back to -180.
            return new CleanToolProcedureParameters
                       {
                           MinPosition = -180,
                           MaxPosition = 180,
                           RotationSpeed = 10,
                           NumberOfCycles = 1,
                           MoveUpDown = false,
                           MovingDistance = 0
                       };
        }
        public static CleanToolProcedureParameters GetDefault(double minPosition, double maxPosition, double speed)
        {
            // Uses the caller's limits and speed with two cycles and the up/down move enabled over
            // a distance of 0.01. For example, GetDefault(-90, 90, 5) runs the -90/90 cycle twice
            // at 5 degree/s.
            return new CleanToolProcedureParameters
                       {
                           MinPosition = minPosition,
                           MaxPosition = maxPosition,
                           RotationSpeed = speed,
                           NumberOfCycles = 2,
                           MoveUpDown = true,
                           MovingDistance = 0.01
                       };
        }

        /// <summary>
        /// Displays the settings contained in this class.
        /// </summary>
        public UserControl GetUserControl(double workAreaMin, double workAreaMax, double rotationSpeedMax)
        {
            // The editor is built on the first call with the given limits and then cached. Later
            // calls return that same control and their arguments are not applied to it.
            return _userControlCleanToolProcedureParametersWithWorkAreaLimitsSet ??
                (_userControlCleanToolProcedureParametersWithWorkAreaLimitsSet =
                 new UserControlCleanToolProcedureParameters
                     {
                         DataContext = this,
                         WorkAreaMin = workAreaMin,
                         WorkAreaMax = workAreaMax,
                         RotationSpeedMax = rotationSpeedMax
                     });
        }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            // Returns null, as IXmlSerializable implementations conventionally do when they
            // provide no schema.
            return null;
        }
        /// <summary>
        /// Handles one child element by name and returns whether it was recognised. ReadString
        /// reads the element text and leaves the reader on its end tag. Numbers are parsed with the
        /// invariant culture, so "0.01" means the same on every machine. The names must match those
        /// written by WriteXml.
        /// </summary>
        public virtual bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "MinPosition": MinPosition = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); return true;
                case "MaxPosition": MaxPosition = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); return true;
                case "RotationSpeed": RotationSpeed = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); return true;
                case "NumberOfCycles": NumberOfCycles = Int32.Parse(reader.ReadString(), CultureInfo.InvariantCulture); return true;
                // Boolean.Parse accepts "True" or "False" in any letter case, matching the text
                // WriteXml writes.
                case "MoveUpDown": MoveUpDown = Boolean.Parse(reader.ReadString()); return true;
                case "MovingDistance": MovingDistance = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); return true;
                // Unrecognised names go to XmlUtils.HandleUnhandledElement and return false;
                // ReadXml does not use the return value.
                default: XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true); return false;
            }
        }
        /// <summary>
        /// Expects the reader on the start tag of the enclosing element, and each Read moves to the
        /// next node. Non-empty child elements go to the virtual ReadXMLElement, so a derived type
        /// can add names. For example, with
        /// &lt;P&gt;&lt;MinPosition&gt;-90&lt;/MinPosition&gt;&lt;MoveUpDown/&gt;&lt;/P&gt;,
        /// MinPosition becomes -90 and the empty MoveUpDown element is skipped, leaving the flag as
        /// it was.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (!reader.IsEmptyElement)
                            {
                                ReadXMLElement(reader.Name, reader);
                            }
                            break;
                        // Each child read stops on the child's own end tag, which the next Read
                        // passes, so the EndElement reached here is the enclosing one. Consuming
                        // it leaves the reader after this object's XML.
                        case XmlNodeType.EndElement: reader.ReadEndElement(); return;
                    }
                }
                catch (Exception e)
                {
                    // A parse failure in one element is handed to Utils.HandleException. Unless
                    // that call throws, reading continues with the next node and the failed
                    // property keeps its earlier value.
                    Utils.HandleException(e, false);
                }
            }
        }
        /// <summary>
        /// Writes the six values as child elements inside whatever element the caller has opened;
        /// the caller also closes it.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            // "R" round-trip formatting with the invariant culture lets Double.Parse in
            // ReadXMLElement restore the exact value.
            writer.WriteElementString("MinPosition", MinPosition.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxPosition", MaxPosition.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("RotationSpeed", RotationSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("NumberOfCycles", NumberOfCycles.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MoveUpDown", MoveUpDown.ToString());
            writer.WriteElementString("MovingDistance", MovingDistance.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        #region Equality
        /// <summary>
        /// Compares the six values in declaration order and stops at the first difference; other
        /// must not be null. The editor controls play no part.
        /// </summary>
        public bool Equals(CleanToolProcedureParameters other)
        {
            if (MinPosition != other.MinPosition)
            {
                return false;
            }
            if (MaxPosition != other.MaxPosition)
            {
                return false;
            }
            if (RotationSpeed != other.RotationSpeed)
            {
                return false;
            }
            if (NumberOfCycles != other.NumberOfCycles)
            {
                return false;
            }
            if (MoveUpDown != other.MoveUpDown)
            {
                return false;
            }
            if (MovingDistance != other.MovingDistance)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Any object that is not this type or a derived type is unequal, null included; otherwise
        /// the typed overload decides.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is CleanToolProcedureParameters))
            {
                return false;
            }
            return Equals((CleanToolProcedureParameters)other);
        }
        /// <summary>
        /// Combines the six hashes with XOR. A bool hashes to 1 or 0, so toggling MoveUpDown flips
        /// only the lowest bit of the result.
        /// </summary>
        public override int GetHashCode()
        {
            return MinPosition.GetHashCode() ^
                   MaxPosition.GetHashCode() ^
                   RotationSpeed.GetHashCode() ^
                   NumberOfCycles.GetHashCode() ^
                   MoveUpDown.GetHashCode() ^
                   MovingDistance.GetHashCode();
        }
        #endregion

        #region Misc
        /// <summary>
        /// Lists every value as "Name: value;" in declaration order, with numbers in the current
        /// culture. For GetDefault() this gives "MinPosition: -180;MaxPosition: 180;RotationSpeed:
        /// 10;NumberOfCycles: 1;MoveUpDown: False;MovingDistance: 0;".
        /// </summary>
        public override string ToString()
        {
            StringBuilder descriptionBuilder = new StringBuilder();
            descriptionBuilder.AppendFormat("{0}: {1};", "MinPosition", MinPosition);
            descriptionBuilder.AppendFormat("{0}: {1};", "MaxPosition", MaxPosition);
            descriptionBuilder.AppendFormat("{0}: {1};", "RotationSpeed", RotationSpeed);
            descriptionBuilder.AppendFormat("{0}: {1};", "NumberOfCycles", NumberOfCycles);
            descriptionBuilder.AppendFormat("{0}: {1};", "MoveUpDown", MoveUpDown);
            descriptionBuilder.AppendFormat("{0}: {1};", "MovingDistance", MovingDistance);
            return descriptionBuilder.ToString();
        }
        #endregion
    }
}
