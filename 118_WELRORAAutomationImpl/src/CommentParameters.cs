/*
 * Holds the free-text payload of a Comment automation command and serializes it as XML, following
 * the same pattern as the camera parameters. WriteXml writes a wrapper element named after the
 * runtime class, containing CommandType and Comment elements. ReadXml scans for those names and
 * assigns the properties back.
 */
using System;
using System.Xml;

namespace WELRORA.AutomationImpl
{
    public class CommentParameters : BaseAutomationCommandParameters, IEquatable<CommentParameters>
    {
        private string _Comment;

        public string Comment
        {
            get { return _Comment; }
            set
            {
                // The notification fires only when the text actually changes, comparing string
                // contents.
                if (_Comment != value)
                {
                    _Comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }

        public CommentParameters()
            : base()
        {
            CommandType = ENAutomationCommandTypes.Comment;
        }

        #region serializable

        /// <summary>
        /// Loops until an end element named GenericRootElementName or the end of input; other
        /// elements are skipped.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "CommandType":
                                CommandType = ParseCommandTypes(reader.ReadString());
                                break;
                            case "Comment":
                                // An empty Comment element yields an empty string, not null.
                                Comment = reader.ReadString();
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // an endelement , will be the out, if the end of this
                        if (reader.Name == GenericRootElementName)
                        {
                            return;
                        }
                        break;
                }

            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // write class identifier so that the derived class will be created ,when deserializing
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("CommandType", CommandType.ToString());
            // WriteElementString writes a null Comment as an empty element, so it reads back as an
            // empty string rather than null.
            writer.WriteElementString("Comment", Comment);
            writer.WriteEndElement(); // Closes the current writer
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Comment: {0}", Comment);
        }


        public bool Equals(CommentParameters other)
        {
            // The string comparison is ordinal and case-sensitive, and two null comments count as
            // equal.
            if (Comment != other.Comment)
            {
                return false;
            }
            return true;
        }
    }
}
