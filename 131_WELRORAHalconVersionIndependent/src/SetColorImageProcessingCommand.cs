/*
 * Holds three display colors, one each for regions, circles and lines, and applies them to the
 * processing data when run. Unlike the other commands here, it calls no executor:
 * HandleImageProcessingCommand only copies the three values onto the
 * IIndependentImageProcessingData it receives. A WPF control bound to this instance edits the
 * colors, and WriteXml and ReadXml store each color by its enum member name.
 */
using System;
using System.Windows;
using System.Xml;
using System.Text;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;

namespace WELRORA.Halcon.VersionIndependent
{
    public class SetColorImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        public ENColors RegionColor
        {
            get { return _regionColor; }
            set { if (_regionColor != value) { _regionColor = value; OnPropertyChanged("RegionColor"); } }
        }
        /// <summary>
        /// The defaults are magenta for regions, cyan for circles and red for lines; a default
        /// stays in place when ReadXml finds no element for that color.
        /// </summary>
        private ENColors _regionColor = ENColors.magenta;

        public ENColors CircleColor
        {
            get { return _circleColor; }
            set { if (_circleColor != value) { _circleColor = value; OnPropertyChanged("CircleColor"); } }
        }
        private ENColors _circleColor = ENColors.cyan;

        public ENColors LineColor
        {
            get { return _lineColor; }
            set { if (_lineColor != value) { _lineColor = value; OnPropertyChanged("LineColor"); } }
        }
        private ENColors _lineColor = ENColors.red;

        public UIElement GetUserControl()
        {
            UserControlSetColor tmpUserControl = new UserControlSetColor();
            tmpUserControl.DataContext = this;
            return tmpUserControl;
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            // The colors are written into idprocessData rather than sent to an executor, and no
            // progress message is reported.
            idprocessData.RegionColor = RegionColor;
            idprocessData.CircleColor = CircleColor;
            idprocessData.LineColor = LineColor;
        }

        public override string ToString()
        {
            StringBuilder tmpString = new StringBuilder();
            // Enum values print as their member names, so a RegionColor of magenta gives "Region
            // color=magenta".
            tmpString.Append(String.Format("Region color={0}", RegionColor));
            tmpString.Append(String.Format("Circle color={0}", CircleColor));
            tmpString.Append(String.Format("Line color={0}", LineColor));
            return tmpString.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            return new SetColorImageProcessingCommand { RegionColor = this.RegionColor, CircleColor = this.CircleColor, LineColor = this.LineColor };
        }

        private ENColors CheckColor(string colorString)
        {
            // Enum.Parse matches member names case-sensitively and throws ArgumentException on
            // text that names no member; a numeric string is taken as the underlying value.
            return (ENColors)Enum.Parse(typeof(ENColors), colorString);
        }

        public override void ReadXml(XmlReader reader)
        {
            // Reads until the end tag SetColorImageProcessingCommand. Colors may appear in any
            // order, unknown elements are ignored, and a color that is not present keeps its
            // current value.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (reader.Name)
                            {
                                case "RegionColor":
                                    RegionColor = CheckColor(reader.ReadString());
                                    break;
                                case "CircleColor":
                                    CircleColor = CheckColor(reader.ReadString());
                                    break;
                                case "LineColor":
                                    LineColor = CheckColor(reader.ReadString());
                                    break;
                            }

                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            if (reader.Name == "SetColorImageProcessingCommand")
                            {
                                reader.ReadEndElement();
                                return;
                            }

                            break;
                        }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);
            // Enum ToString writes the member name, such as "magenta", which CheckColor parses
            // back in ReadXml.
            writer.WriteElementString("RegionColor", RegionColor.ToString());
            writer.WriteElementString("CircleColor", CircleColor.ToString());
            writer.WriteElementString("LineColor", LineColor.ToString());
            writer.WriteEndElement();
        }
    }
}
