/*
 * A touchdown parameter type that adds an overtravel distance limit, read from the
 * OvertravelDistanceLimitTouchdown element, with all other children passed to the base reader. It
 * returns no UI element, and its WriteXml and equality are inherited, so the limit is neither
 * written nor compared. CompatibilityTouchdownParameters does not carry the limit over; it sets
 * the landing force to a tenth of the maximum force instead.
 */
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public class TouchdownParametersOvertravelDistanceLimit : BaseTouchdownParameters, ITouchdownParameters, IXmlSerializable
    {
        public double OvertravelDistanceLimitTouchdown { get; set; }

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
                        if (reader.Name == "OvertravelDistanceLimitTouchdown")
                        {
                            OvertravelDistanceLimitTouchdown = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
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
    }
    #endregion
}
