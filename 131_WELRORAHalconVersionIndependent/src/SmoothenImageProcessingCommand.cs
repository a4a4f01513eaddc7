/*
 * Holds the settings of a smoothing step: a filter type and an alpha value that is kept between
 * 0.01 and 50. When the step runs, it hands itself to the execution object returned by
 * HalconVersionIndependent.GetHalconExecuteImageProcessing. The settings are change-notifying
 * properties, and the user control from GetUserControl binds to them with the command itself as
 * DataContext. WriteXml stores both values under an element named after the runtime type. ReadXml
 * reads them back until it meets an end tag with the literal class name, and alpha is written and
 * parsed with the invariant culture.
 */
namespace WELRORA.Halcon.VersionIndependent
{
    using System.Xml;
    using System.Text;
    using System.Windows;
    using ImageProcessingCommandUserInterfaces;
    using WELRORA.BridgeInterfaces;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;
    using System.Globalization;

    /// <summary>
    /// class for smoothimageprocessingcommand
    /// </summary>
    public class SmoothenImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// minimum alpha
        /// </summary>
        private const double MinimumAlpha = 0.01;

        /// <summary>
        /// mazimum alpha
        /// </summary>
        private const double MaximumAlpha = 50.0;

        /// <summary>
        /// filter type
        /// </summary>
        private ENSmoothFilters _filter = ENSmoothFilters.deriche2;

        /// <summary>
        /// alpha value
        /// </summary>
        private double _alpha = 0.5;

        /// <summary>
        /// Filter type property
        /// </summary>
        public ENSmoothFilters Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        /// <summary>
        /// Property for alpha
        /// </summary>
        public double Alpha
        {
            get { return _alpha; }
            set
            {
                // A value outside 0.01 to 50 is dropped without notice and the old alpha stays, so
                // assigning 0 or 60 to a new command leaves 0.5. Assigning an equal value raises
                // no PropertyChanged.
                if (_alpha != value && value >= MinimumAlpha && value <= MaximumAlpha)
                {
                    _alpha = value;
                    OnPropertyChanged("Alpha");
                }
            }
        }

        /// <summary>
        /// Get UserControlSmoothImage
        /// </summary>
        /// <returns>usercontrol</returns>
        public UIElement GetUserControl()
        {
            // The control binds directly to this command, so edits in the view change the live
            // Filter and Alpha at once.
            return new UserControlSmoothImage { DataContext = this };
        }

        /// <summary>
        /// Override of ToString
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Parts are appended with no separator, and Alpha is formatted with the current
            // culture, so the defaults give "Filter=deriche2Alpha=0.5". This text feeds the
            // progress message and is not read back.
            sb.Append(string.Format("Filter={0}", this.Filter));

            sb.Append(string.Format("Alpha={0}", this.Alpha));

            return sb.ToString();
        }

        /// <summary>
        /// Clone the SmoothenImageProcessingCommand
        /// </summary>
        /// <returns>IImageProcessingCommand</returns>
        public IImageProcessingCommand Clone()
        {
            // Values pass through the setters; an alpha this command already holds is inside the
            // allowed range, so the copy gets the same values.
            return new SmoothenImageProcessingCommand()
            {
                Filter = this.Filter,
                Alpha = this.Alpha
            };
        }

        /// <summary>
        /// Handle the image processing
        /// </summary>
        /// <param name="idprocessData">idprocessData</param>
        /// <param name="drawservice">drawservice</param>
        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(string.Format("Execute Smooth image: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().SmoothenImageExecute(this, idprocessData);
        }

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="reader">stream</param>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Expects the reader on the command's start tag; each Read moves to the next node, and
            // child elements other than Filter and Alpha are skipped. Enum.Parse and double.Parse
            // throw on text they cannot convert, and an out-of-range alpha is silently ignored by
            // the setter.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Filter":
                                this.Filter = (ENSmoothFilters)System.Enum.Parse(typeof(ENSmoothFilters), reader.ReadString());
                                break;
                            case "Alpha":
                                this.Alpha = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // Only the end tag carrying the literal class name ends the loop;
                        // ReadEndElement consumes it so the caller's reader stands after the
                        // command.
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
        /// Write
        /// </summary>
        /// <param name="writer">stream</param>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // Always use the typename as root node!
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("Filter", this.Filter.ToString());
            // Written with the invariant culture to match the parse in ReadXml, so 0.5 is stored
            // as "0.5" and not "0,5" under a comma-decimal locale.
            writer.WriteElementString("Alpha", this.Alpha.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
