/*
 * Configures a threshold step. It holds an ordered list of Threshold bands plus flags for
 * subtraction, for use of a remembered region and for use of a color channel, and a color space
 * name. When the step runs, it passes itself to the execution object from
 * HalconVersionIndependent. The list never reads as empty through its property, because the getter
 * adds a default Threshold on demand; ReadXml and Clone rely on that first entry existing.
 * Substract and UseCurrentlyRememberedRegion switch each other off, so starting from the defaults
 * they are never both true. Settings are edited through ViewThreshold via ViewModelThreshold and
 * stored as XML with a nested Thresholds element.
 */
namespace WELRORA.Halcon.VersionIndependent
{
    using System;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Collections.ObjectModel;
    using System.Text;
    using System.Diagnostics;
    using System.Windows;
    using System.Globalization;
    using WELRORA.Halcon.VersionIndependent.ViewModels;
    using WELRORA.Halcon.VersionIndependent.Views;
    using WELRORA.BridgeInterfaces;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// Class for ThresholdImageProcessingCommand
    /// </summary>
    public class ThresholdImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// _thresholds
        /// </summary>
        private ObservableCollection<Threshold> _thresholds = new ObservableCollection<Threshold>();

        /// <summary>
        /// _subtract
        /// </summary>
        private bool _substract = true;

        /// <summary>
        /// Get or set  
        /// property for Threshholds
        /// </summary>
        public ObservableCollection<Threshold> Thresholds
        {
            get
            {
                // Reading the property can change the list: an empty list gets one default
                // Threshold, so callers always see at least one entry, and FirstOrDefault through
                // this getter never yields null.
                if (this._thresholds.Count == 0)
                {
                    this._thresholds.Add(new Threshold());
                }
                return this._thresholds;
            }

            set
            {
                // Null or empty collections are ignored and the current list stays, so an assigned
                // list always starts with at least one entry.
                if (value != null && value.Count > 0)
                {
                    this._thresholds = value;
                    OnPropertyChanged("Thresholds");
                }
            }
        }

        /// <summary>
        /// Get or set  
        /// property for Thresholds.Subtract
        /// </summary>
        public bool Substract
        {
            get { return _substract; }
            set
            {
                if (_substract != value)
                {
                    // Turning subtraction on clears the remembered-region flag. That setter only
                    // calls back here when it is set to true, so the two setters cannot call each
                    // other in a loop.
                    _substract = value;
                    if (value)
                    {
                        this.UseCurrentlyRememberedRegion = false;
                    }

                    OnPropertyChanged("Substract");
                }
            }
        }

        /// <summary>
        /// flag for using the currently remembered region
        /// </summary>
        private bool _useCurrentlyRememberedRegion = false;

        /// <summary>
        /// property for flag
        /// </summary>
        public bool UseCurrentlyRememberedRegion
        {
            get { return _useCurrentlyRememberedRegion; }
            set
            {
                if (_useCurrentlyRememberedRegion != value)
                {
                    _useCurrentlyRememberedRegion = value;
                    // Turning the remembered region on clears Substract; turning it off leaves
                    // Substract as it is, so both flags can be false at the same time.
                    if (value)
                    {
                        this.Substract = false;
                    }

                    OnPropertyChanged("UseCurrentlyRememberedRegion");
                }
            }
        }

        /// <summary>
        /// variable  for threshold
        /// </summary>
        public Threshold ListeningThreshold { get; set; }

        /// <summary>
        /// flag for UseColorChannel
        /// </summary>
        private bool _useColorChannel = false;
        /// <summary>
        /// get or set
        /// flag for UseColorChannel
        /// </summary>
        public bool UseColorChannel
        {
            get { return _useColorChannel; }
            set
            {
                if (_useColorChannel != value)
                {
                    _useColorChannel = value;
                    OnPropertyChanged("UseColorChannel");
                }
            }
        }


        /// <summary>
        /// Color space name used when no ColorSpace element is read. The text is stored as given,
        /// with no check on its value in this class.
        /// </summary>
        private string _colorSpace = "rgb";
        /// <summary>
        /// get or set
        /// ColorSpace
        /// </summary>
        public string ColorSpace
        {
            get { return _colorSpace; }
            set
            {
                if (_colorSpace != value)
                {
                    _colorSpace = value;
                    OnPropertyChanged("ColorSpace");
                }
            }
        }

        /// <summary>
        /// Get UserControlThreshold
        /// </summary>
        /// <returns>usercontrol</returns>
        public UIElement GetUserControl()
        {
            // The view binds to a ViewModelThreshold built around this command rather than to the
            // command directly.
            var viewModel = new ViewModelThreshold(this);

            return new ViewThreshold() { DataContext = viewModel };
        }

        /// <summary>
        /// for execture processing
        /// </summary>
        /// <param name="idprocessData">idprocess</param>
        /// <param name="drawservice">drawservice</param>
        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            // The full settings text goes to the trace output, while the progress report carries
            // only a fixed message.
            Trace.WriteLine(string.Format("Execute threshold: {0}", this.ToString()));
            Utils.ReportProgress("Execute threshold");
            HalconVersionIndependent.GetHalconExecuteImageProcessing().ThresholdCommandExecute(this, idprocessData);
        }

        /// <summary>
        /// Add treshold
        /// </summary>
        public void AddThreshold()
        {
            // Goes through the getter, so on an empty list the default entry is created first and
            // the new band becomes the second entry.
            this.Thresholds.Add(new Threshold());
        }

        /// <summary>
        /// GetBrightnessInformation
        /// </summary>
        /// <param name="area">area</param>
        /// <param name="region">region data</param>
        /// <returns>arguments</returns>
        public override string GetBrightnessInformation(object area, object region)
        {
            // Area and region are handed on untouched together with this command; the returned
            // text comes from the execution object.
            return HalconVersionIndependent.GetHalconExecuteImageProcessing().GetBrightnessInformation(this, area, region);
        }

        /// <summary>
        /// Override of ToString
        /// </summary>
        /// <returns>ToString</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Starts with the subtraction flag and appends each band's own ToString; the defaults
            // give "substract from = True, AutoThreshold = False, Threshold1 =   0, Threshold2 =
            // 0".
            sb.Append(string.Format("substract from = {0}", this.Substract));
            foreach (Threshold thres in this.Thresholds)
            {
                sb.Append(string.Format(", {0}", thres));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Clone the ThresholdImageProcessingCommand
        /// </summary>
        /// <returns>IImageProcessingCommand</returns>
        public IImageProcessingCommand Clone()
        {
            // Each flag goes through its setter. Take a source with Substract false and the
            // remembered region on: Substract=false leaves the region flag false, then
            // UseCurrentlyRememberedRegion=true sets it, so the clone ends with the same pair as
            // the source.
            var clone = new ThresholdImageProcessingCommand()
            {
                Substract = this.Substract,
                UseColorChannel = this.UseColorChannel,
                ColorSpace = this.ColorSpace,
                UseCurrentlyRememberedRegion = this.UseCurrentlyRememberedRegion
            };
            int count = 0;
            foreach (Threshold thres in this.Thresholds)
            {
                if (count == 0)
                {
                    // Reading clone.Thresholds has already created one default entry, so the first
                    // source band is copied into it by value.
                    var clone2 = clone.Thresholds.FirstOrDefault();
                    if (clone2 == null)
                    {
                        clone.Thresholds.Add(thres);
                    }
                    else
                    {
                        thres.CopyProperties(thres, clone2);
                    }
                }
                else
                {
                    // Later thresholds are copied into new Threshold objects, so the clone does not
                    // share them with the original.
                    var copy = new Threshold();
                    thres.CopyProperties(thres, copy);
                    clone.Thresholds.Add(copy);
                }

                count++;
            }

            return clone;
        }

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="reader">stream</param>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads two layouts: a Thresholds element holding Threshold children, as WriteXml
            // produces, and bare AutoThreshold, ThresholdMode, ThresholdRange, Threshold1 and
            // Threshold2 elements, which are applied to the first entry of the list. Unknown
            // elements are skipped, and the Parse calls throw on text they cannot convert.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string item = reader.Name;
                        switch (item)
                        {
                            case "AutoThreshold":
                                bool autothreshold = bool.Parse(reader.ReadString());
                                // FirstOrDefault goes through the Thresholds getter, so the
                                // default first entry exists and receives the value; the same
                                // holds for the other bare threshold elements below.
                                this.Thresholds.FirstOrDefault().AutoThreshold = autothreshold;
                                break;
                            case "Sigma":
                                int.Parse(reader.ReadString());
                                break;
                            case "ThresholdMode":
                                ENThresholdMode mode = (ENThresholdMode)System.Enum.Parse(typeof(ENThresholdMode), reader.ReadString());
                                this.Thresholds.FirstOrDefault().ThresholdMode = mode;
                                break;
                            case "ThresholdRange":
                                ENThresholdRange thresRange = (ENThresholdRange)System.Enum.Parse(typeof(ENThresholdRange), reader.ReadString());
                                this.Thresholds.FirstOrDefault().ThresholdRange = thresRange;
                                break;
                            case "Threshold1":
                                int threshold1 = int.Parse(reader.ReadString());
                                this.Thresholds.FirstOrDefault().Threshold1 = threshold1;
                                break;
                            case "Threshold2":
                                int threshold2 = int.Parse(reader.ReadString());
                                this.Thresholds.FirstOrDefault().Threshold2 = threshold2;
                                break;
                            case "Thresholds":
                                reader.ReadString();
                                break;
                            // ReadString on Thresholds stops at the first nested threshold, whose
                            // values then fill the default first entry through the cases above; the
                            // later ones are appended, so a list of N loads as N thresholds.
                            case "Threshold":
                                var threshold = new Threshold();
                                threshold.ReadXml(reader);
                                if (threshold != null)
                                {
                                    this.Thresholds.Add(threshold);
                                }

                                break;
                            case "UseColorChannel":
                                UseColorChannel = bool.Parse(reader.ReadString());
                                break;
                            case "ColorSpace":
                                ColorSpace = reader.ReadString();
                                break;
                            case "Substract":
                                Substract = bool.Parse(reader.ReadString());
                                break;
                            case "UseCurrentlyRememberedRegion":
                                // Goes through the setter, so True here clears Substract. WriteXml
                                // writes this element before Substract, and saved pairs are never
                                // both true, so the loaded pair matches the saved one.
                                UseCurrentlyRememberedRegion = bool.Parse(reader.ReadString());
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // The end of the Thresholds wrapper is consumed here and reading goes on;
                        // the check below then looks at the node the reader has moved to.
                        if (reader.Name == "Thresholds")
                        {
                            reader.ReadEndElement();
                        }
                        // Only the command's own end tag stops reading; it is consumed so the
                        // caller resumes after the command.
                        if ( reader.Name == "ThresholdImageProcessingCommand")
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
            // The field starts non-null and the setter refuses null, and the getter never yields
            // an empty list. So the Thresholds wrapper is written for every command, with one
            // Threshold element per entry in list order.
            if (this.Thresholds != null && this.Thresholds.Count > 0)
            {
                writer.WriteStartElement("Thresholds");
                foreach (Threshold thres in this.Thresholds)
                {
                    thres.WriteXml(writer);
                }

                writer.WriteEndElement();
            }

            writer.WriteElementString("UseColorChannel", this.UseColorChannel.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("UseCurrentlyRememberedRegion", this.UseCurrentlyRememberedRegion.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ColorSpace", this.ColorSpace);
            // Flags are written as "True" or "False" with the invariant culture, matching
            // bool.Parse in ReadXml.
            writer.WriteElementString("Substract", this.Substract.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

    }
}
