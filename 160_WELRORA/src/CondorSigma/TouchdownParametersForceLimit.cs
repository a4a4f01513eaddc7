/*
 * A touchdown parameter type that adds a landing force, read from either a ForceLimitTouchdown or
 * a LandingForce element, with all other children passed to the base reader. It offers no UI
 * element. WriteXml, Equals and GetHashCode are inherited, so only the two base values are written
 * and compared. CompatibilityTouchdownParameters copies its force into a TouchdownParameters.
 */
using System.Globalization;
using System.Windows;
using System.Xml;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public class TouchdownParametersForceLimit: BaseTouchdownParameters, ITouchdownParameters
    {
        public double LandingForce { get; set; }

        public override UIElement GetUiElementTouchdownParameters()
        {
            return null;
        }

        #region Xml serialization

        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        var elementName = reader.Name;
                        if (elementName == "ForceLimitTouchdown" || elementName == "LandingForce")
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
        #endregion
    }
}
