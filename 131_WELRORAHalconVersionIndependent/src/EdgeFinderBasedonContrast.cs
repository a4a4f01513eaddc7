/*
 * Holds the settings of one edge-finding step of an image-processing program and runs that step
 * through the Halcon executor registered in HalconVersionIndependent. The editor binds to the
 * properties through GetUserControl, and each setter raises PropertyChanged only when the value
 * really changes. HandleImageProcessingCommand reports the step by its ToString text, then hands
 * this object and the processing data to the executor, which reads the settings back. WriteXml and
 * ReadXml store the settings as child elements with invariant culture, so the numbers parse the
 * same way on any system.
 */
using System;
using System.Globalization;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// Finds the edges of the current image by teaching a shape model on it with the given
    /// Contrast and searching it again; the found outline becomes the region. Angles in degrees.
    /// </summary>
    public class EdgeFinderBasedonContrast : BaseImageProcessingCommand, IImageProcessingCommand
    {
        private double _angleStart;
        public double AngleStart
        {
            get { return _angleStart; }
            set { if (_angleStart != value) { _angleStart = value; OnPropertyChanged(nameof(AngleStart)); } }
        }

        /// <summary>
        /// With the start left at 0, the default extent of 360 gives a full turn, and ToString
        /// shows angle 0..360.
        /// </summary>
        private double _angleExtend = 360;
        public double AngleExtend
        {
            get { return _angleExtend; }
            set { if (_angleExtend != value) { _angleExtend = value; OnPropertyChanged(nameof(AngleExtend)); } }
        }

        private double _contrast = 30;
        public double Contrast
        {
            get { return _contrast; }
            set { if (_contrast != value) { _contrast = value; OnPropertyChanged(nameof(Contrast)); } }
        }

        /// <summary>
        /// The number of matches and the allowed overlap are passed on as set; no setter here
        /// limits them.
        /// </summary>
        private int _nrMatches = 1;
        public int NrMatches
        {
            get { return _nrMatches; }
            set { if (_nrMatches != value) { _nrMatches = value; OnPropertyChanged(nameof(NrMatches)); } }
        }

        private double _maxOverlap = 0.5;
        public double MaxOverlap
        {
            get { return _maxOverlap; }
            set { if (_maxOverlap != value) { _maxOverlap = value; OnPropertyChanged(nameof(MaxOverlap)); } }
        }

        /// <summary>
        /// This value is written and read by member name, and Enums keeps those names equal to
        /// Halcon parameter strings.
        /// </summary>
        private ENSubPixel _subPixel = ENSubPixel.least_squares;
        public ENSubPixel SubPixel
        {
            get { return _subPixel; }
            set { if (_subPixel != value) { _subPixel = value; OnPropertyChanged(nameof(SubPixel)); } }
        }

        public System.Windows.UIElement GetUserControl()
        {
            return new ImageProcessingCommandUserInterfaces.UserControlEdgeFinderBasedOnContrast() { DataContext = this };
        }

        /// <summary>
        /// Needs a Halcon plug-in to have called SetHalconVersionDependent first, because
        /// GetHalconExecuteImageProcessing returns null until then. The progress text is reported
        /// before the executor is called.
        /// </summary>
        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(string.Format("Execute edge finder: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().EdgefinderBasedOnContrastExecute(this, idprocessData);
        }

        public override string ToString()
        {
            // The end angle is shown as start plus extent: a start of 10 with an extent of 90
            // gives angle 10..100.
            return string.Format(CultureInfo.InvariantCulture, "Edge finder, angle {0}..{1}, contrast={2}, matches={3}, overlap={4}, subpixel={5}",
                AngleStart, AngleStart + AngleExtend, Contrast, NrMatches, MaxOverlap, SubPixel);
        }

        /// <summary>
        /// Copies every setting into a new command, so editing the copy leaves this one unchanged.
        /// </summary>
        public IImageProcessingCommand Clone()
        {
            return new EdgeFinderBasedonContrast()
            {
                AngleStart = AngleStart, AngleExtend = AngleExtend, Contrast = Contrast,
                NrMatches = NrMatches, MaxOverlap = MaxOverlap, SubPixel = SubPixel
            };
        }

        /// <summary>
        /// Reads child elements until the closing tag named after this class, then consumes that
        /// tag, so the reader is left after this command. Unknown element names are skipped. Text
        /// that does not parse throws from double.Parse, int.Parse or Enum.Parse, and any values
        /// already read stay set.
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
                            case "AngleStart": AngleStart = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                            case "AngleExtend": AngleExtend = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                            case "Contrast": Contrast = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                            case "NrMatches": NrMatches = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                            case "MaxOverlap": MaxOverlap = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                            case "SubPixel": SubPixel = (ENSubPixel)Enum.Parse(typeof(ENSubPixel), reader.ReadString()); break;
                        }
                        break;
                    // The end tags of the value elements carry other names, so only this class's
                    // closing tag stops the loop.
                    case XmlNodeType.EndElement:
                        if (reader.Name == "EdgeFinderBasedonContrast")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Doubles use the round-trip format R, so ReadXml gets back exactly the same value.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("AngleStart", AngleStart.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("AngleExtend", AngleExtend.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Contrast", Contrast.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("NrMatches", NrMatches.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxOverlap", MaxOverlap.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("SubPixel", SubPixel.ToString());
            writer.WriteEndElement();
        }
    }
}
