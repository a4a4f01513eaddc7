/*
 * Holds the two touchdown settings that every touchdown parameter type shares: the maximum
 * distance to search for the surface and the landing speed. It also provides their XML reading and
 * writing, value equality, and a helper that picks a landing force for a force range. Subclasses
 * implement ReadXml by looping over child elements, handling their own names and passing the rest
 * to ReadXMLElement; WriteXml writes the base elements, and a subclass override can extend it.
 * ToString treats the stored values as metres and metres per second, so 0.0005 prints as 500 [µm].
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public abstract class BaseTouchdownParameters : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<BaseTouchdownParameters>
    {
        public const string GenericRootElementName = "TouchdownParameters";

        public double MaxDistanceFindSurface { get; set; }
        public double LandingSpeed { get; set; }

        public BaseTouchdownParameters()
        {
        }

        /// <summary>
        /// Copy constructor that copies only the two base values; subclasses must copy their own
        /// fields themselves.
        /// </summary>
        public BaseTouchdownParameters(BaseTouchdownParameters p)
        {
            MaxDistanceFindSurface = p.MaxDistanceFindSurface;
            LandingSpeed = p.LandingSpeed;
        }

        /// <summary>
        /// Returns a landing force in the same units as forceRange. Along the measurement direction
        /// it is 2 % of the range, so a range of 10 gives 0.2. Otherwise it steps with the range:
        /// up to 100 gram-force gives 10 gram-force, above 100 up to 1000 gives 50, and above 1000
        /// gives 200.
        /// </summary>
        public static double GetOptimalLandingForceForForceRange(double forceRange, bool landingForceInMeasurementDirection)
        {
            if (landingForceInMeasurementDirection)
            {
                return 0.02 * forceRange;
            }
            else
            {
                var optimalForce = SiUnitsBase.FromGramForce(10.0);
                if ((forceRange > SiUnitsBase.FromGramForce(100.0)) && (forceRange <= SiUnitsBase.FromGramForce(1000.0)))
                {
                    optimalForce = SiUnitsBase.FromGramForce(50.0);
                }
                else if (forceRange > SiUnitsBase.FromGramForce(1000.0))
                {
                    optimalForce = SiUnitsBase.FromGramForce(200.0);
                }

                return optimalForce;
            }
        }

        #region Xml serialization
        /// <summary>
        /// Reads one child element that the subclass did not handle, with the reader on that
        /// element's start tag. VelocityDownFindSurface is read as the landing speed. The three
        /// velocity elements are parsed and discarded, so they must still hold invariant-culture
        /// numbers or double.Parse throws.
        /// </summary>
        protected void ReadXMLElement(string elementName, XmlReader reader)
        {
            switch(elementName)
            {
                case "MaxDistanceFindSurface":
                    MaxDistanceFindSurface = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                case "VelocityDownFindSurface":
                case "LandingSpeed":
                    LandingSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                case "VelocityUp": // We don't need these, however, the UPF may have these variables set.
                case "SpeedToShearHeight":
                case "SpeedToStepbackHeight": // We don't need these, however, the UPF may have these variables set.
                    double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    break;
                default:
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false);
                    break;
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public abstract void ReadXml(XmlReader reader);

        /// <summary>
        /// The "R" round-trip format with the invariant culture lets double.Parse in ReadXMLElement
        /// restore exactly the same value.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("MaxDistanceFindSurface", this.MaxDistanceFindSurface.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("LandingSpeed", this.LandingSpeed.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        /// <summary>
        /// XOR of the two hashes, matching the two values that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return MaxDistanceFindSurface.GetHashCode() ^ LandingSpeed.GetHashCode();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "maxDistanceFindSurface = {0} [µm]", 1000000*MaxDistanceFindSurface);
            sb.AppendFormat(CultureInfo.InvariantCulture, ", LandingSpeed = {0} [µm/s]", 1000000*LandingSpeed);
            return sb.ToString();
        }

        #region IEquatable<BaseTouchdownParameters> Members

        public bool Equals(BaseTouchdownParameters other)
        {
            if (MaxDistanceFindSurface != other.MaxDistanceFindSurface) return false;
            if (LandingSpeed != other.LandingSpeed) return false;
            return true;
        }
        #endregion
        public abstract UIElement GetUiElementTouchdownParameters();
    }
}
