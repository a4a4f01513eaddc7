/*
 * Holds three display colours, for regions, circles and lines, and copies them onto the shared
 * ImageProcessingData when the command runs, so commands after it in the pipeline find these
 * colours there. The colours are bindable properties edited through the control from
 * GetUserControl. WriteXml writes each colour as its ENColors member name, and ReadXml reads them
 * back through CheckColor, which first maps two names to other colours before parsing.
 */
using System;
using System.Text;
using System.Windows;
using System.Xml;
using HalconDotNet;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
namespace WELRORA.Halcon.PatternRecognition
{
    public class SetColorImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
         /// <summary>
         /// Exposed through ListenMode; HandleImageProcessingCommand does not read it.
         /// </summary>
         private ENListeningModes _listenMode;
        /// <summary>
        /// Setters raise PropertyChanged only on a real change, so the bound control updates once
        /// for each new colour.
        /// </summary>
        public ENColors RegionColor {
            get {
                return _regionColor;
            }
            set {
                if (_regionColor != value) {
                    _regionColor = value;
                    OnPropertyChanged("RegionColor");
                }
            }
        }

        public ENColors CircleColor {
            get {
                return _circleColor;
            }
            set {
                if (_circleColor != value) {
                    _circleColor = value;
                    OnPropertyChanged("CircleColor");
                }
            }
        }

        public ENColors LineColor {
            get {
                return _lineColor;
            }
            set {
                if (_lineColor != value) {
                    _lineColor = value;
                    OnPropertyChanged("LineColor");
                }
            }
        }

        public ENListeningModes ListenMode {
            get {
                return _listenMode;
            }
            set {
                if (_listenMode != value) {
                    _listenMode = value;
                    OnPropertyChanged("ListenMode");
                }
            }
        }

        #region IImageProcessingCommand Members

        public UIElement GetUserControl()
        {
            return new UserControlSetColor()
            {
                DataContext = this
            };
        }

        public override void HandleImageProcessingCommand( ImageProcessingData processData,Services.HalconViewAreaDrawService service )
        {
            // With no data object there is nothing to update, and the command does nothing.
            if (processData == null )
            {
                return;
            }
            // All three colours are assigned on every run and overwrite whatever an earlier colour
            // command set.
            processData.RegionColor = this.RegionColor ;
            processData.CircleColor = this.CircleColor ;
            processData.LineColor = this.LineColor ;
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append(string.Format("Region color={0}",this.RegionColor));
            output.Append(string.Format("Circle color={0}", this.CircleColor));
            output.Append(string.Format("Line color={0}", this.LineColor));
            return output.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            // The three colours copied here replace the initial values the new instance starts
            // with.
            SetColorImageProcessingCommand clone = new SetColorImageProcessingCommand();
            clone.RegionColor =this.RegionColor ;
            clone.CircleColor =this.CircleColor ;
            clone.LineColor =this.LineColor ;
            return clone;
        }
        #endregion
/// <summary>
/// The initial colours apply to a new instance and to any colour element that is absent from the
/// XML read by ReadXml.
/// </summary>
private ENColors _regionColor = ENColors.magenta;
        private ENColors _circleColor = ENColors.cyan;
        private ENColors _lineColor = ENColors.red;

        /// <summary>
        /// The names "blue" and "green" are mapped to cyan and coral before parsing. Any other text
        /// must match an ENColors member name exactly, because Enum.Parse here matches case and
        /// throws for unknown names.
        /// </summary>
        private ENColors CheckColor(string colorString) {
            if (colorString == "blue") {
                return ENColors.cyan;
            }
            if (colorString == "green") {
                return ENColors.coral;
            }
            return (ENColors)Enum.Parse(typeof(ENColors), colorString);
        }

        /// <summary>
        /// Reads colour elements until the SetColorImageProcessingCommand end tag and ignores other
        /// elements. The end tag is consumed, so the caller continues after this command's element.
        /// </summary>
        public override void ReadXml( XmlReader reader )
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "RegionColor":
                                this.RegionColor = CheckColor( reader.ReadString() );
                                break;
                            case "CircleColor":
                                this.CircleColor = CheckColor(reader.ReadString());
                                break;
                            case "LineColor":
                                this.LineColor = CheckColor(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "SetColorImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public override void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement(this.GetType().Name);

            // Enum ToString writes the member name, which the Enum.Parse call in CheckColor turns
            // back into the same value.
            writer.WriteElementString("RegionColor", this.RegionColor.ToString());
            writer.WriteElementString("CircleColor", this.CircleColor.ToString());
            writer.WriteElementString("LineColor", this.LineColor.ToString());
            writer.WriteEndElement();
        }
    }
}
