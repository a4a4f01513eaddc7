/*
 * Turns the reduced processed image into a region by grey-level thresholding and stores it as
 * processData.InputRegion. The image is first converted to grey. Then either HALCON's automatic
 * binary threshold runs with a mode and range, or a fixed band between Threshold1 and Threshold2
 * is used, with its result either replacing the incoming region or united with it. Settings are
 * change-notifying properties for a WPF user control and are saved and restored as XML.
 */
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml;
using HalconDotNet;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
using System.Xml.Serialization;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.UtilsManaged;
using System;

namespace WELRORA.Halcon.PatternRecognition
{
    public class ThresholdImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Starts in manual mode with both bounds at 0, so an untouched command selects only grey
        /// value 0.
        /// </summary>
        private bool _autoThreshold = false;
        private ENThresholdMode _thresholdMode;
        private ENThresholdRange _thresholdRange;
        private int _theshold1 = 0;
        private int _theshold2 = 0;

        /// <summary>
        /// Default true: the threshold result replaces the incoming region instead of being united
        /// with it.
        /// </summary>
        private bool _substract = true;

        /// <summary>
        /// Unlike the other commands, this one defaults its listening mode to Threshold1.
        /// </summary>
        private ENListeningModes _listenMode = ENListeningModes.Threshold1;

        #region Critical piece of parameters

        public bool AutoThreshold
        {
            get
            {
                return _autoThreshold;
            }

            set
            {
                if (_autoThreshold != value)
                {
                    _autoThreshold = value;
                    OnPropertyChanged("AutoThreshold");
                }
            }
        }

        /// <summary>
        /// Threshold mode when auto-threshold is set
        /// </summary>
        public ENThresholdMode ThresholdMode
        {
            get
            {
                return _thresholdMode;
            }

            set
            {
                if (_thresholdMode != value)
                {
                    _thresholdMode = value;
                    OnPropertyChanged("ThresholdMode");
                }
            }
        }

        /// <summary>
        /// Threshold range when auto-threshold is set
        /// </summary>
        public ENThresholdRange ThresholdRange
        {
            get
            {
                return _thresholdRange;
            }

            set
            {
                if (_thresholdRange != value)
                {
                    _thresholdRange = value;
                    OnPropertyChanged("ThresholdRange");
                }
            }
        }

        /// <summary>
        /// Lowest bound of threshold range 
        /// </summary>
        public int Threshold1
        {
            get
            {
                return _theshold1;
            }

            set
            {
                if (_theshold1 != value)
                {
                    _theshold1 = value;
                    OnPropertyChanged("Threshold1");
                }
            }
        }

        /// <summary>
        /// Highest bound of threshold range
        /// </summary>
        public int Threshold2
        {
            get
            {
                return _theshold2;
            }

            set
            {
                if (_theshold2 != value)
                {
                    _theshold2 = value;
                    OnPropertyChanged("Threshold2");
                }
            }
        }

        /// <summary>
        /// When true, subtract; else it unions
        /// </summary>
        public bool Substract
        {
            get { return _substract; }
            set
            {
                if (_substract != value)
                {
                    _substract = value;
                    OnPropertyChanged("Substract");
                }
            }
        }
        #endregion


        public ENListeningModes ListenMode
        {
            get
            {
                return _listenMode;
            }

            set
            {
                if (_listenMode != value)
                {
                    _listenMode = value;
                    OnPropertyChanged("ListenMode");
                }
            }
        }


        #region IImageProcessingCommand implementation

        /// <summary>
        /// Gets the user control for the threshold image processing command
        /// </summary>
        /// <returns>UserCOntrol found</returns>
        public UIElement GetUserControl()
        {
            // Each call builds a new control whose bindings act on this instance.
            return new UserControlThreshold() { DataContext = this };
        }

        /// <summary>
        /// Handles the command (e.g. thresholding, transforming to inner rectangle1)
        /// </summary>
        /// <param name="processData">Processed data (this may be updated)</param>
        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress(string.Format("Execute Threshold: {0}", this.ToString()));

            #region Apply image processing

            // Auto-threshold OR Threshold on range

            HObject thresholdedImage;

            HObject grayImage = null;

            // Only ReducedProcessedImage is used, so thresholding sees the domain earlier commands
            // restricted it to.
            HOperatorSet.Rgb1ToGray(processData.ReducedProcessedImage, out grayImage);

            if (AutoThreshold)
            {
                #region Autothreshold

                // Mode and range enum names are passed as HALCON strings. The chosen threshold
                // value is discarded, and Substract has no effect in automatic mode: the result
                // always replaces InputRegion.
                HOperatorSet.BinaryThreshold(grayImage, out thresholdedImage, ThresholdMode.ToString(), ThresholdRange.ToString(), out _);
                #endregion
            }
            else
            {
                #region Threshold on range
                {
                    // The bounds are ordered so either can be the larger. For example,
                    // Threshold1=200 and Threshold2=50 give smallest=50 and highest=200; equal
                    // bounds select a single grey value.
                    int smallest = (Threshold1 < Threshold2) ? (Threshold1) : (Threshold2);
                    int highest = (Threshold2 > Threshold1) ? (Threshold2) : (Threshold1);

                    // Subtract when set to true
                    if (Substract)
                    {
                        // Replace mode: the new region holds only the pixels inside the band, and
                        // the previous InputRegion is dropped.
                        HOperatorSet.Threshold(grayImage, out thresholdedImage, smallest, highest);
                    }
                    else // Union
                    {
                        HObject temp = null;
                        HOperatorSet.Threshold(grayImage, out temp, smallest, highest);

                        // Union mode keeps the previous InputRegion and adds the pixels inside the
                        // band.
                        HOperatorSet.Union2(processData.InputRegion, temp, out thresholdedImage);
                    }
                }

                #endregion
            }

            // InputRegion is overwritten in every branch.
            processData.InputRegion = thresholdedImage;

            #endregion
        }

        /// <summary>
        /// Output always ends with a comma in automatic mode, for example "Auto threshold=True,",
        /// and omits mode and range. Manual mode adds both bounds and the Substract flag.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Auto threshold={0},", AutoThreshold));

            if (!AutoThreshold)
            {
                sb.Append(string.Format("threshold 1={0},", Threshold1));
                sb.Append(string.Format("threshold 2={0},", Threshold2));
                sb.Append(string.Format("substract from={0}", Substract));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Copies the threshold settings; ListenMode returns to its Threshold1 default in the
        /// clone.
        /// </summary>
        public IImageProcessingCommand Clone()
        {
            return new ThresholdImageProcessingCommand()
            {
                Threshold1 = this.Threshold1, 
                Threshold2 = this.Threshold2, 
                ThresholdMode = this.ThresholdMode,
                ThresholdRange = this.ThresholdRange,
                AutoThreshold = this.AutoThreshold,
                Substract = this.Substract
            };
        }

        #endregion


        /// <summary>
        /// Reads the XML definition of this instance
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads child elements until the closing ThresholdImageProcessingCommand element;
            // unknown element names are skipped.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "AutoThreshold":
                                AutoThreshold = Boolean.Parse(reader.ReadString());
                                break;
                            case "Sigma":
                                // A Sigma element is parsed as an integer and the value dropped,
                                // so non-integer text there still throws.
                                Int32.Parse(reader.ReadString());
                                break;
                            case "ThresholdMode":
                                ThresholdMode = (ENThresholdMode)Enum.Parse(typeof(ENThresholdMode), reader.ReadString());
                                break;
                            case "ThresholdRange":
                                ThresholdRange = (ENThresholdRange)Enum.Parse(typeof(ENThresholdRange), reader.ReadString());
                                break;
                            case "Threshold1":
                                // Parsed with the current culture, matching WriteXml, which writes
                                // these ints without a culture argument.
                                Threshold1 = Int32.Parse(reader.ReadString());
                                break;
                            case "Threshold2":
                                Threshold2 = Int32.Parse(reader.ReadString());
                                break;
                            case "Substract":
                                Substract = Boolean.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        if (reader.Name == "ThresholdImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the XML definition of this instance
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // The element name comes from the runtime type, which ReadXml compares against to end
            // its loop.
            writer.WriteStartElement(this.GetType().Name);

            writer.WriteElementString("AutoThreshold", AutoThreshold.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ThresholdMode", ThresholdMode.ToString());
            writer.WriteElementString("ThresholdRange", ThresholdRange.ToString());
            writer.WriteElementString("Threshold1", Threshold1.ToString());
            writer.WriteElementString("Threshold2", Threshold2.ToString());
            writer.WriteElementString("Substract", Substract.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }
    }
}
