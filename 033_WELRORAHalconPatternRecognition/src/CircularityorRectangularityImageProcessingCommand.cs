/*
 * Keeps only the parts of the current region that are close to circular or close to rectangular.
 * HandleImageProcessingCommand splits InputRegion into connected components. It keeps the
 * components whose circularity or rectangularity lies between FromValue and 1, then merges them
 * back into a single InputRegion for later steps. Circularity chooses which shape measure is used.
 * FromValue is held within 0 to 1 by its setter, and both settings are persisted through ReadXml
 * and WriteXml.
 */
using HalconDotNet;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.PatternRecognition.Services;

namespace WELRORA.Halcon.PatternRecognition
{
    public class CircularityorRectangularityImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// True selects components by circularity; false selects them by rectangularity.
        /// </summary>
        private bool _circularity;
        private double _fromValue;
        private ENListeningModes _listenMode;

        public bool Circularity
        {
            get
            {
                return _circularity;
            }
            set
            {
                if (this._circularity != value)
                {
                    this._circularity = value;
                    OnPropertyChanged("Circularity");
                }
            }
        }

        public double FromValue
        {
            get
            {
                return _fromValue;
            }
            set
            {
                // Values outside 0 to 1 are ignored and the previous threshold stays; for example,
                // 1.5 or -0.1 leave FromValue unchanged. An out-of-range value read from XML is
                // dropped the same way.
                if (this._fromValue != value && value >= 0.0 && value <= 1)
                {
                    this._fromValue = value;
                    OnPropertyChanged("FromValue");
                }
            }
        }

        public ENListeningModes ListenMode
        {
            get
            {
                return _listenMode;
            }
            set
            {
                if (this._listenMode != value)
                {
                    this._listenMode = value;
                    OnPropertyChanged("ListenMode");
                }
            }
        }

        public UIElement GetUserControl()
        {
            return new ImageProcessingCommandUserInterfaces.UserControlCircularityOrRectangularity() { DataContext = this };
        }

        #region IImageProcessingCommand
        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress("Execute select circular or rectangular regions: " + ToString());

            // With no input region there is nothing to split or select, so InputRegion is left
            // exactly as it was.
            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            HObject output;
            // Connection breaks the region into its separate connected pieces, so each piece is
            // judged on its own shape.
            HOperatorSet.Connection(processData.InputRegion, out output);

            if (output != null)
            {
                if (Circularity)
                {
                    // Keeps the components whose measure lies in [FromValue, 1]. With FromValue
                    // 0.8, a component of circularity 0.9 stays and one of 0.5 is dropped. The
                    // filtered set replaces the component set in place.
                    HOperatorSet.SelectShape(output, out output, "circularity", "and", FromValue, 1);
                }
                else
                {
                    HOperatorSet.SelectShape(output, out output, "rectangularity", "and", FromValue, 1);
                }

                if (output != null)
                {
                    HObject output2;
                    // Union1 joins the surviving components into one region, so later steps again
                    // see a single InputRegion.
                    HOperatorSet.Union1(output, out output2);
                    processData.InputRegion = output2;
                }
                else
                {
                    processData.InputRegion = null;
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (Circularity)
            {
                sb.Append(string.Format("Region circularity, from {0} to 100% circular", FromValue));
            }
            else
            {
                sb.Append(string.Format("Region rectangularity, from {0} to 100% rectangular", FromValue));
            }

            return sb.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            return new CircularityorRectangularityImageProcessingCommand() { Circularity = Circularity, FromValue = FromValue, ListenMode = ListenMode };
        }
        #endregion
        #region  Read and write Xml

        /// <summary>
        /// Reads child elements until the end tag named after this class, and consumes that end
        /// tag. bool.Parse and double.Parse throw on malformed text.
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
                            case "Circularity":
                                this.Circularity = bool.Parse(reader.ReadString());
                                break;
                            case "FromValue":
                                this.FromValue = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                        }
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
            writer.WriteElementString("Circularity", this.Circularity.ToString(CultureInfo.InvariantCulture));
            // The round-trip format R keeps every digit of FromValue, so a saved threshold reloads
            // as the same double.
            writer.WriteElementString("FromValue", this.FromValue.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion
    }
}
