/*
 * Smooths both the reduced and the unreduced processed image with a chosen filter and strength,
 * leaving the region untouched. Filter and Alpha are change-notifying properties bound by a WPF
 * user control, and Alpha only accepts values inside a fixed range. HandleImageProcessingCommand
 * runs HALCON's SmoothImage on each image with the same settings and then replaces both images in
 * processData. ReadXml and WriteXml save and restore the two settings as child elements.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml;
using HalconDotNet;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.PatternRecognition
{
    public class SmoothenImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        // Set default values
        private ENSmoothFilters _filter = ENSmoothFilters.deriche2;
        /// <summary>
        /// Default 0.5, inside the range the Alpha setter accepts.
        /// </summary>
        private double _alpha = 0.5;

        private ENListeningModes _listenMode;

        #region Critical piece of parameters

        public ENSmoothFilters Filter
        {
            get
            {
                return _filter;
            }

            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        public double Alpha
        {
            get
            {
                return _alpha;
            }

            set
            {
                // Values outside 0.01 to 50 are ignored without an exception or notification; for
                // example, setting 100 keeps the current value, and ReadXml applies this same
                // check.
                if ((_alpha != value) &&
                    ((value >= 0.01) && (value <= 50)))
                {
                    _alpha = value;
                    OnPropertyChanged("Alpha");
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

        public UIElement GetUserControl()
        {
            return new UserControlSmoothImage() { DataContext = this };
        }

        /// <summary>
        /// Filter and Alpha are appended with no separator between them, giving for example
        /// "Filter=deriche2Alpha=0.5" with Alpha in the current culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Filter={0}", Filter));
            sb.Append(string.Format("Alpha={0}", Alpha));
            return sb.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            // Only Filter and Alpha are copied; ListenMode stays at its default in the clone.
            return new SmoothenImageProcessingCommand() { Filter = this.Filter, Alpha = this.Alpha };
        }

        /// <summary>
        /// Handles the command (e.g. thresholding, transforming to inner rectangle1)
        /// </summary>
        /// <param name="processData">Processed data (this may be updated)</param>
        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress(string.Format("Execute Smooth image: {0}", this.ToString()));

            #region Apply image processing

            // Smooth (Reduced)

            HObject reducedImage;

            // The enum member name is passed as HALCON's filter name string, so ENSmoothFilters
            // names must match the filter names SmoothImage accepts.
            HOperatorSet.SmoothImage(processData.ReducedProcessedImage, out reducedImage, Filter.ToString(), Alpha);

            // Smooth (Unreduced)

            HObject unreducedImage;

            // The unreduced image gets identical settings so that both images stay consistent for
            // later commands that switch between them.
            HOperatorSet.SmoothImage(processData.UnreducedProcessedImage, out unreducedImage, Filter.ToString(), Alpha);

            {
                // Both images are assigned only after both calls have succeeded, so a failure in
                // either call leaves processData unchanged.
                processData.ReducedProcessedImage = reducedImage;
                processData.UnreducedProcessedImage = unreducedImage;
            }

            #endregion
        }

        #endregion


        /// <summary>
        /// Reads the XML definition of this instance
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads child elements until the closing SmoothenImageProcessingCommand element; an
            // unknown filter name or malformed number throws.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Filter":
                                Filter = (ENSmoothFilters)Enum.Parse(typeof(ENSmoothFilters), reader.ReadString());
                                break;
                            case "Alpha":
                                // The value passes through the Alpha setter, so a stored value
                                // outside 0.01 to 50 is dropped and the current value kept.
                                Alpha = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "SmoothenImageProcessingCommand")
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
            writer.WriteStartElement(this.GetType().Name);

            writer.WriteElementString("Filter", Filter.ToString());
            // Written with the invariant culture to match the invariant parse in ReadXml.
            writer.WriteElementString("Alpha", Alpha.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }
    }
}
