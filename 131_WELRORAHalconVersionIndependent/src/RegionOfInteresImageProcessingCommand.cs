/*
 * Holds the settings of a region-of-interest step and carries them through editing, execution and
 * XML storage: two corner points given as row/column pairs, a rotation and a subtract flag.
 * GetUserControl returns a WPF control bound straight to this instance.
 * HandleImageProcessingCommand logs the settings and hands this instance, with the processing
 * data, to the executor from HalconVersionIndependent. WriteXml and ReadXml save and restore the
 * six values, and Clone copies the same six into a new instance.
 */
using System;
using System.Windows;
using System.Xml;
using System.Globalization;
using System.Text;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// dis class performs region of interest (ROI)
    /// </summary>
    public class RegionOfInteresImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Each setter stores the value and calls OnPropertyChanged with the property's name only
        /// when the value differs, so assigning an equal value, for example 0 to a new instance in
        /// Clone, raises nothing.
        /// </summary>
        public double Row1 { get { return _row1; } set { if (_row1 != value) { _row1 = value; OnPropertyChanged("Row1"); } } }
        private double _row1;
        public double Col1 { get { return _col1; } set { if (_col1 != value) { _col1 = value; OnPropertyChanged("Col1"); } } }
        private double _col1;
        public double Row2 { get { return _row2; } set { if (_row2 != value) { _row2 = value; OnPropertyChanged("Row2"); } } }
        private double _row2;
        public double Col2 { get { return _col2; } set { if (_col2 != value) { _col2 = value; OnPropertyChanged("Col2"); } } }
        private double _col2;
        public double Rotation { get { return _rotation; } set { if (_rotation != value) { _rotation = value; OnPropertyChanged("Rotation"); } } }
        private double _rotation;
        public bool Substract { get { return _substract; } set { if (_substract != value) { _substract = value; OnPropertyChanged("Substract"); } } }
        /// <summary>
        /// Starts as true, so a new instance keeps true unless Clone, the bound control or ReadXml
        /// assigns something else.
        /// </summary>
        private bool _substract = true;

        public UIElement GetUserControl()
        {
            UserControlRegionOfInterest tmpUserControl = new UserControlRegionOfInterest();
            // Setting DataContext to this makes the control's bindings read and write the
            // properties of this very instance.
            tmpUserControl.DataContext = this;
            return tmpUserControl;
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(String.Format("Execute Region of interest: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().RegionOfInterestExecute(this, idprocessData);
        }

        public override string ToString()
        {
            StringBuilder tmpString = new StringBuilder();
            // Invariant culture keeps a decimal point on every locale; for example Row1=10.5,
            // Col1=20, Row2=40, Col2=60, Rotation=0, Substract=true gives "Row 1=10.5, col 1=20,
            // row 2=40, col 2=60, rot=0, substract=True".
            tmpString.Append(String.Format(CultureInfo.InvariantCulture, "Row 1={0}, col 1={1}, row 2={2}, col 2={3}, rot={4}, substract={5}", Row1, Col1, Row2, Col2, Rotation, Substract));
            return tmpString.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            return new RegionOfInteresImageProcessingCommand { Row1 = this.Row1, Col1 = this.Col1, Row2 = this.Row2, Col2 = this.Col2, Rotation = this.Rotation, Substract = this.Substract };
        }

        public override void ReadXml(XmlReader reader)
        {
            // Reads node by node until the end tag named RegionOfInteresImageProcessingCommand,
            // the name WriteXml writes from GetType().Name. Children may come in any order,
            // unknown ones are passed over, and a missing child leaves its property as it was. If
            // that end tag never comes, the loop stops when Read returns false at the end of
            // input.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (reader.Name)
                            {

                                case "Row1":
                                    // ReadString returns the element's text and moves onto its end
                                    // tag; Double.Parse throws on text that is not a number.
                                    Row1 = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "Col1":
                                    Col1 = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "Row2":
                                    Row2 = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "Col2":
                                    Col2 = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "Rotation":
                                    Rotation = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "Substract":
                                    Substract = Boolean.Parse(reader.ReadString());
                                    break;
                            }

                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            if (reader.Name == "RegionOfInteresImageProcessingCommand")
                            {
                                // Consuming the closing tag leaves the reader on the node after
                                // this command.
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
            // The "R" round-trip format writes digits that let Double.Parse in ReadXml rebuild the
            // same double, independent of locale.
            writer.WriteElementString("Row1", Row1.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Col1", Col1.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Row2", Row2.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Col2", Col2.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Rotation", Rotation.ToString("R", CultureInfo.InvariantCulture));
            // Writes "True" or "False", which Boolean.Parse in ReadXml accepts.
            writer.WriteElementString("Substract", Substract.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
