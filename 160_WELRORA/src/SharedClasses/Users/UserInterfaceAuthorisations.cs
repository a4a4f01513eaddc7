using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// The rights of one user group on the user interface: its operator level and, per user
    /// control, which framework elements are visible and enabled. Stored per group as XML.
    /// </summary>
    public class UserInterfaceAuthorisations : IXmlSerializable, IAuthorizableUserControlFinder
    {
        /// <summary>
        /// Name of the root element; the same for derived classes, so that a stored
        /// SoftwareUserInterfaceAuthorisations reads back as group authorisations.
        /// </summary>
        public string GenericRootElementName = "UserInterfaceAuthorisations";

        public EnOperatorLevel Level { get; set; }

        public List<UIAuthorisation> Authorisations { get; set; } = new List<UIAuthorisation>();

        /// <summary>
        /// The entries of one user control, matched on UCName.
        /// </summary>
        public List<UIAuthorisation> GetUserControlAuthorisations(string userControlName)
        {
            return Authorisations.Where(a => a.UCName == userControlName).ToList();
        }

        /// <summary>
        /// A group named after an operator level (e.g. "Engineer") gets that level; any other name
        /// keeps the stored level.
        /// </summary>
        public void DeduceOperatorLevelFromName(string userGroupName)
        {
            var levelName = Enum.GetNames(typeof(EnOperatorLevel)).FirstOrDefault(n => string.Equals(n, userGroupName, StringComparison.OrdinalIgnoreCase));
            if (levelName != null)
                Level = (EnOperatorLevel) Enum.Parse(typeof(EnOperatorLevel), levelName);
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Level", Level.ToString());
            foreach (var authorisation in Authorisations)
                authorisation.WriteXml(writer);
        }

        /// <summary>
        /// Reads up to the end element named GenericRootElementName.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Authorisations = new List<UIAuthorisation>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Level")
                    {
                        Level = (EnOperatorLevel) Enum.Parse(typeof(EnOperatorLevel), reader.ReadString());
                    }
                    else if (reader.Name == "UIAuthorisation")
                    {
                        var authorisation = new UIAuthorisation();
                        authorisation.ReadXml(reader);
                        Authorisations.Add(authorisation);
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == GenericRootElementName)
                {
                    return;
                }
            }
        }

        #endregion
    }
}
