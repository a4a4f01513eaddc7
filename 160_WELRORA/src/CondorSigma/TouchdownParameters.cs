/*
 * The current touchdown parameter type: the shared search distance and landing speed plus a
 * landing force. It provides defaults derived from the sensor's maximum force, XML reading that
 * accepts several element names for the force, and a report text in the user's units. It also
 * checks the landing force against bands chosen by sensor size, which aborts the test when the
 * force falls outside them. Instances come from GetDefault, the copy constructor or ReadXml.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public class TouchdownParameters: BaseTouchdownParameters, ITouchdownParameters, IEquatable<TouchdownParameters>
    {
        public double LandingForce { get; set; }

        public TouchdownParameters()
        {
        }

        /// <summary>
        /// Copies the base values; LandingForce is taken only when the source is itself a
        /// TouchdownParameters, otherwise it stays 0.
        /// </summary>
        public TouchdownParameters(BaseTouchdownParameters baseTouchdownParameters) : base(baseTouchdownParameters)
        {
            if (baseTouchdownParameters is TouchdownParameters tp)
            {
                LandingForce = tp.LandingForce;
                LandingSpeed = tp.LandingSpeed;
                MaxDistanceFindSurface = tp.MaxDistanceFindSurface;
            }
        }

        public override UIElement GetUiElementTouchdownParameters()
        {
            return new UserControlTouchdownParameters(this);
        }

        /// <summary>
        /// A landing speed of 100e-6 is 100 µm/s in the units ToString shows. The force comes from
        /// TouchdownForceOptimum, so a sensor below 1300 gram-force gets 10 gram-force.
        /// </summary>
        public static TouchdownParameters GetDefault(double sensormax, double maxDistance)
        {
            double force = TouchdownForceOptimum(sensormax);
            return new TouchdownParameters()
            {
                MaxDistanceFindSurface = maxDistance,
                LandingSpeed = 100.0e-6,
                LandingForce = force
            };
        }

        /// <summary>
        /// Uses a fixed 500 µm search distance and 100 µm/s speed with the given force.
        /// </summary>
        public static TouchdownParameters GetDefault(double landingForce)
        {
            return new TouchdownParameters()
            {
                MaxDistanceFindSurface = 500.0e-6,
                LandingSpeed = 100.0e-6,
                LandingForce = landingForce
            };
        }

        #region Xml serialization

        /// <summary>
        /// Reads children until the first end tag the loop reaches. ForceLimitTouchdown,
        /// ForceLimitZ and LandingForce all set LandingForce, so files that use the ForceLimit
        /// type's names still load; all other names go to ReadXMLElement.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        var elementName = reader.Name;
                        if (elementName == "ForceLimitTouchdown" || elementName == "ForceLimitZ" || elementName == "LandingForce")
                        {
                            LandingForce = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            ReadXMLElement(reader.Name, reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the base elements first, then LandingForce, which ReadXml reads back under the
        /// same name.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString("LandingForce", LandingForce.ToString("R", CultureInfo.InvariantCulture));
        }
        #endregion

        public override bool Equals(object other)
        {
            if (!(other is TouchdownParameters)) return false;
            return Equals((TouchdownParameters)other);
        }

        public override int GetHashCode()
        {
            // Combines the hash of the two shared values with the force hash, matching what Equals
            // compares.
            return base.GetHashCode() ^ LandingForce.GetHashCode();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append(", ");
            sb.AppendFormat(CultureInfo.InvariantCulture, "LandingForce = {0} [N]", LandingForce);
            return sb.ToString();
        }

        /// <summary>
        /// Builds three report lines, each value formatted by the given converter into the user's
        /// preferred unit and culture. A non-breaking space after each colon keeps label and value
        /// together, and the speed unit is composed as length unit over time unit.
        /// </summary>
        public string ToStringForReports(FormatterLengthToUserPreference lengthConverter, FormatterForceToUserPreference forceConverter)
        {
            var sb = new StringBuilder();

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Landing force :\u00A0{0} {1}",
                forceConverter.Convert(LandingForce, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Max. landing distance :\u00A0{0} {1}",
                lengthConverter.Convert(MaxDistanceFindSurface, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Landing speed :\u00A0{0} [{1}/{2}]",
                lengthConverter.Convert(LandingSpeed, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.Unit, UnitTimePreset.Unit));

            return sb.ToString();
        }

        /// <summary>
        /// Steps the default landing force by sensor capacity: below 1300 gram-force gives 10, from
        /// 1300 to below 13000 gives 30, and 13000 or more gives 300 gram-force. A 5000 gram-force
        /// sensor therefore gets 30.
        /// </summary>
        public static double TouchdownForceOptimum(double sensormaxforce)
        {
            if (sensormaxforce < SiUnitsBase.FromGramForce(1300.0)) 
            {
                return SiUnitsBase.FromGramForce(10.0);
            }
            if (sensormaxforce >= SiUnitsBase.FromGramForce(1300.0) && sensormaxforce < SiUnitsBase.FromGramForce(13000.0)) 
            {
                return SiUnitsBase.FromGramForce(30.0);
            }

            return SiUnitsBase.FromGramForce(300.0);
        }

        /// <summary>
        /// Picks an allowed landing-force band from the sensor's maximum force, each threshold
        /// being 1.3 times a nominal size. Below 13 gram-force the band is 1 to 95 g; below 1.3
        /// kgf, 5 to 95 g; below 13 kgf, 20 to 2000 g; below 260 kgf, 200 to 10000 g; otherwise 200
        /// to 20000 g. Both bounds are inclusive, so a 1 kgf sensor with a 100 g landing force
        /// fails because 100 exceeds 95.
        /// </summary>
        public void AssertShearTouchdownParameters(double sensormaxforce, string sensorName)
        {
            double forceMin;
            double forceMax;
            if (sensormaxforce < 1.3*SiUnitsBase.FromGramForce(10.0))
            {
                forceMin = SiUnitsBase.FromGramForce(1.0);
                forceMax = SiUnitsBase.FromGramForce(95.0);
            }
            else if (sensormaxforce < 1.3 * SiUnitsBase.FromKiloGramForce(1.0)) 
            {
                forceMin = SiUnitsBase.FromGramForce(5.0);
                forceMax = SiUnitsBase.FromGramForce(95.0); 
            }
            else if (sensormaxforce < 1.3 * SiUnitsBase.FromKiloGramForce(10.0)) 
            {
                forceMin = SiUnitsBase.FromGramForce(20.0);
                forceMax = SiUnitsBase.FromGramForce(2000.0);
            }
            else if (sensormaxforce < 1.3 * SiUnitsBase.FromKiloGramForce(200.0)) 
            {
                forceMin = SiUnitsBase.FromGramForce(200.0);
                forceMax = SiUnitsBase.FromGramForce(10000.0);
            }
            else 
            {
                forceMin = SiUnitsBase.FromGramForce(200.0);
                forceMax = SiUnitsBase.FromGramForce(20000.0);
            }

            // The message, with the values formatted in the user's force unit, is shown to the
            // user and then thrown as an AbortedException with AbortTest severity.
            if (forceMin > LandingForce || forceMax < LandingForce)
            {
                var forceConverter = new FormatterForceToUserPreference();
                var forceMinString = (string)forceConverter.Convert(forceMin, typeof(string), null, CultureInfo.InvariantCulture) + " " + UnitForcePreset.UnitInBrackets;
                var forceMaxString = (string)forceConverter.Convert(forceMax, typeof(string), null, CultureInfo.InvariantCulture) + " " + UnitForcePreset.UnitInBrackets;
                var landingForceString = (string)forceConverter.Convert(LandingForce, typeof(string), null, CultureInfo.InvariantCulture) + " " + UnitForcePreset.UnitInBrackets;
                var messageContent = string.Format(CultureInfo.InvariantCulture, Resources.F4_Landing_force_not_between_and_for_sensor, landingForceString, forceMinString, forceMaxString, sensorName);
                Utils.MessageBoxImpl.MessageBoxShow(messageContent, Resources.Touchdown_parameters_incorrect, MessageBoxButton.OK);
                throw new AbortedException(messageContent, SharedClassesApplicationErrors.AbortedException) { ErrorSeverity = ErrorSeverity.AbortTest };
            }
        }

        #region IEquatable<TouchdownParameters> Members

        public bool Equals(TouchdownParameters other)
        {
            // base.Equals resolves to the base class's typed Equals, which compares search
            // distance and landing speed.
            if (!base.Equals(other)) return false;
            if (LandingForce != other.LandingForce) return false;
            return true;
        }
        #endregion

    }
}
