/*
 * Holds the settings of a filter step that keeps regions by circularity or by rectangularity, from
 * a lower bound between 0 and 1. The editor control gets the instance as its DataContext,
 * HandleImageProcessingCommand logs the settings and passes the instance to the Halcon executor,
 * and ReadXml/WriteXml keep Circularity and FromValue in child elements of an element named after
 * the class.
 */
using System.Linq;
using System.Text;
using WELRORA.UtilsManaged;

using System.Xml;
using System.Globalization;

namespace WELRORA.Halcon.VersionIndependent
{
    public class CircularityorRectangularityImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// True selects the circularity measure and false the rectangularity one; ToString picks
        /// its wording from it.
        /// </summary>
        private bool _circularity;
        public bool Circularity
        {
            get { return _circularity; }
            set { if (_circularity != value) { _circularity = value; OnPropertyChanged(nameof(Circularity)); } }
        }

        private double _fromValue;
        public double FromValue
        {
            get { return _fromValue; }
            // Values outside 0..1 are dropped without error and the old value stays; a FromValue
            // of 1.5 read from XML is ignored the same way.
            set { if (_fromValue != value && value >= 0 && value <= 1) { _fromValue = value; OnPropertyChanged(nameof(FromValue)); } }
        }

        public System.Windows.UIElement GetUserControl()
        {
            ImageProcessingCommandUserInterfaces.UserControlCircularityOrRectangularity icrcr = new ImageProcessingCommandUserInterfaces.UserControlCircularityOrRectangularity() { DataContext = this };

            return icrcr;
       }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(string.Format("Execute select circular or rectangular regions: {0}", this.ToString()));

            HalconVersionIndependent.GetHalconExecuteImageProcessing().CircularityOrRectangularityExecute(this, idprocessData);
        }

        #region IImageProcessingCommand Members

        /// <summary>
        /// With Circularity true and FromValue 0.8 this gives "Region circularity, from 0.8 to 100%
        /// circular", with the number in the current culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (this.Circularity)
                sb.Append(string.Format ("Region circularity, from {0} to 100% circular", FromValue));
            else
                sb.Append(string.Format("Region rectangularity, from {0} to 100% rectangular", FromValue));

            return sb.ToString();
        }


        public IImageProcessingCommand Clone()
        {
            CircularityorRectangularityImageProcessingCommand icmd = new CircularityorRectangularityImageProcessingCommand()
            {
               ListenMode = this.ListenMode,
               Circularity= this.Circularity,
               FromValue = this.FromValue
            };

            return icmd;
        }

        #endregion

        #region XML serialization

            public override void ReadXml(XmlReader reader)
            {
                // Child elements with a known name are parsed from their text and other names are
                // not acted on. The loop ends only at the
                // CircularityorRectangularityImageProcessingCommand end tag, which ReadEndElement
                // consumes.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                // bool.Parse accepts True or False in any letter case and throws
                                // FormatException on any other text.
                                case "Circularity": Circularity = bool.Parse(reader.ReadString()); break;
                                case "FromValue": FromValue = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;                    }
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == "CircularityorRectangularityImageProcessingCommand")
                            {
                                reader.ReadEndElement();
                                return;
                            }
                            break;
                    }
                }
            }

            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement(this.GetType().Name);
                writer.WriteElementString("Circularity", Circularity.ToString(CultureInfo.InvariantCulture));
                // The R format writes a round-trip string, so FromValue reads back as the same
                // double.
                writer.WriteElementString("FromValue", FromValue.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            #endregion
    }
}
