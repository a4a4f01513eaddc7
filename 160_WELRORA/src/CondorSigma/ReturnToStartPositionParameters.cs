/*
 * Holds the speed and distance used to return to a start position, plus a flag for whether that
 * move is shown in the graph, and reports the current length and time units for them. The numeric
 * properties raise PropertyChanged when they change, and the user control gets this object as its
 * DataContext so it can bind to them. The object saves and loads its values as XML child elements,
 * reads some element names it no longer keeps, and compares instances by value.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public class ReturnToStartPositionParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<ReturnToStartPositionParameters>
    {

        #region backingvariables
        /// <summary>
        /// Field default for a new instance; ReadXml resets the speed to 0.001 instead.
        /// </summary>
        private double _movementSpeed = 0.1;
        private double _movementDistance;
        #endregion

        #region public properties
        public bool IncludeInGraph { get; set; }
        public double MovementSpeed
        {
            get
            {
                return _movementSpeed;
            }
            set
            {
                if (_movementSpeed != value)
                {
                    _movementSpeed = value;
                    OnPropertyChanged("MovementSpeed");
                }

            }

        }

        public double MovementDistance
        {
            get
            {
                return _movementDistance;
            }
            set
            {
                if (_movementDistance != value)
                {
                    _movementDistance = value;
                    OnPropertyChanged("MovementDistance");
                }

            }

        }

        /// <summary>
        /// Reads the preset on every get and raises no change notification, so a bound view shows a
        /// new unit only when it reads the value again.
        /// </summary>
        public string DistanceUnit
        {
            get
            {
                return UnitLengthPreset.Unit;
            }
        }

        public string SpeedUnit
        {
            get
            {
                // Builds a compound unit such as length unit, slash, time unit from the two
                // presets.
                return UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;
            }
        }


        #endregion public properties

        public UIElement GetUIElementReturntoStartParameters()
        {
            // Bindings in the control resolve against this instance and follow its PropertyChanged
            // events.
            return new UserControlReturnToStartParameters() { DataContext = this };
        }

        // --- Serialization ---
        #region Serialization
        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            #region Initialize
            // Values are reset first, so an element missing from the XML leaves 0.001, 0 or false
            // rather than what the object held before.
            IncludeInGraph = false;
            MovementSpeed = 0.001;
            MovementDistance = 0;
            #endregion

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case (XmlNodeType.Element):
                        #region XmlNodeType.Element
                        // Empty elements such as <MovementSpeed/> are skipped, so the reset value
                        // stays.
                        if (!reader.IsEmptyElement)
                        {
                            string n = reader.Name;
                            if (n == "UseMachineMaxSpeed")
                            {
                                // Parsed into a local and thrown away, which only moves the reader
                                // past the element.
                                bool UseMachineMaxSpeed = bool.Parse(reader.ReadString());
                            }
                            else if (n == "Velocity")
                            {
                                ((BaseXYVector)new Velocity()).ReadXml(reader);
                            }
                            else if (n == "IncludeInGraph")
                            {
                                IncludeInGraph = bool.Parse(reader.ReadString()); ;
                            }
                            else if (n == "MovementSpeed")
                            {
                                MovementSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            }
                            else if (n == "MovementDistance")
                            {
                                MovementDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                XmlUtils.HandleUnhandledElement(reader, n, GetType());
                            }
                        }
                        break;
                        #endregion

                    case (XmlNodeType.EndElement):
                        #region XmlNodeType.EndElement
                        // Returns at the first end tag the loop reaches, taken to be the end of
                        // the enclosing element.
                        return;
                        #endregion
                }
            }
        }


        public void WriteXml(XmlWriter writer)
        {
            // Writes only child elements, with no wrapper, so the caller or XmlSerializer supplies
            // the enclosing element that ReadXml stops at.
            writer.WriteElementString("IncludeInGraph", IncludeInGraph.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MovementSpeed", MovementSpeed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MovementDistance", MovementDistance.ToString("R", CultureInfo.InvariantCulture));
        }


        #endregion

        #region IEquatable & base class overrides
        public bool Equals(ReturnToStartPositionParameters other)
        {
            if ((object)other == null)
                return false;

            // MovementDistance takes part in equality but not in the hash.
            if (this.IncludeInGraph != other.IncludeInGraph)
                return false;
            if (this.MovementDistance != other.MovementDistance)
                return false;
            if (this.MovementSpeed != other.MovementSpeed)
                return false;
            return true;
        }

        public override bool Equals(object other)
        {
            // The type test also returns false for null.
            if (!(other is ReturnToStartPositionParameters))
                return false;
            return this.Equals((ReturnToStartPositionParameters)other);
        }

        public override int GetHashCode()
        {
            var h = IncludeInGraph.GetHashCode()
                ^ MovementSpeed.GetHashCode();
            return h;
        }

        public override string ToString()
        {
             StringBuilder sb = new StringBuilder();
            sb.Append(IncludeInGraph);
                // Output follows IncludeInGraph with no separator, for example "TrueReturn speed:
                // 0.1".
                sb.AppendLine("Return speed: " + MovementSpeed.ToString(CultureInfo.InvariantCulture));

            return sb.ToString();
        }
        #endregion

    }
}
