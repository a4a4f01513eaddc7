/*
 * Holds the settings of a region filter on width, height and area: for each measure a flag plus a
 * minimum and a maximum, nine values in all. The flags start false and the bounds start at zero.
 * GetUserControl returns a WPF control that edits this instance through its DataContext.
 * HandleImageProcessingCommand reports progress and passes this instance, with the processing
 * data, to RegionSizeOrAreaSelectionExecute. WriteXml and ReadXml store and restore all nine
 * values by element name, and Clone copies every one of them.
 */
using System;
using System.Windows;
using System.Xml;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;

namespace WELRORA.Halcon.VersionIndependent
{
    public class RegionSelectionSizeOrArea : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Setters call OnPropertyChanged only when the new value differs from the stored one. Each
        /// flag is stored apart from its bounds: turning a check off keeps its Min and Max values,
        /// and those values are still cloned and saved.
        /// </summary>
        public bool CheckWidth { get { return _checkWidth; } set { if (_checkWidth != value) { _checkWidth = value; OnPropertyChanged("CheckWidth"); } } }
        private bool _checkWidth = false;
        /// <summary>
        /// No relation between MinWidth and MaxWidth, or between the other pairs, is enforced here;
        /// any double is stored as given.
        /// </summary>
        public double MinWidth { get { return _minWidth; } set { if (_minWidth != value) { _minWidth = value; OnPropertyChanged("MinWidth"); } } }
        private double _minWidth;
        public double MaxWidth { get { return _maxWidth; } set { if (_maxWidth != value) { _maxWidth = value; OnPropertyChanged("MaxWidth"); } } }
        private double _maxWidth;
        public bool CheckHeight { get { return _checkHeight; } set { if (_checkHeight != value) { _checkHeight = value; OnPropertyChanged("CheckHeight"); } } }
        private bool _checkHeight = false;
        public double MinHeight { get { return _minHeight; } set { if (_minHeight != value) { _minHeight = value; OnPropertyChanged("MinHeight"); } } }
        private double _minHeight;
        public double MaxHeight { get { return _maxHeight; } set { if (_maxHeight != value) { _maxHeight = value; OnPropertyChanged("MaxHeight"); } } }
        private double _maxHeight;
        public bool CheckArea { get { return _checkArea; } set { if (_checkArea != value) { _checkArea = value; OnPropertyChanged("CheckArea"); } } }
        private bool _checkArea = false;
        public double MinArea { get { return _minArea; } set { if (_minArea != value) { _minArea = value; OnPropertyChanged("MinArea"); } } }
        private double _minArea;
        public double MaxArea { get { return _maxArea; } set { if (_maxArea != value) { _maxArea = value; OnPropertyChanged("MaxArea"); } } }
        private double _maxArea;

        /// <summary>
        /// The returned control has this instance as DataContext, so its bindings change these
        /// properties directly.
        /// </summary>
        public UIElement GetUserControl()
        {
            UserControlRegionSelectionSizeArea tmpUserControl = new UserControlRegionSelectionSizeArea();
            tmpUserControl.DataContext = this;
            return tmpUserControl;
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(String.Format("Execute region selection based on width, height and/or area: {0}", this.ToString()));
            // The executor receives this instance itself, not a copy, so it sees the values as
            // they stand at execution time.
            HalconVersionIndependent.GetHalconExecuteImageProcessing().RegionSizeOrAreaSelectionExecute(this, idprocessData);
        }

        public override string ToString()
        {
            return null;
        }

        public IImageProcessingCommand Clone()
        {
            // The clone is a separate instance holding the same nine values, so later edits to
            // either one do not reach the other. The assignment order here differs from the
            // declaration order, which has no effect because each setter touches only its own
            // field.
            return new RegionSelectionSizeOrArea
            {
                MinHeight = this.MinHeight,
                MaxHeight = this.MaxHeight,
                MinWidth = this.MinWidth,
                MaxWidth = this.MaxWidth,
                MinArea = this.MinArea,
                MaxArea = this.MaxArea,
                CheckHeight = this.CheckHeight,
                CheckArea = this.CheckArea,
                CheckWidth = this.CheckWidth
            };
        }

        public override void ReadXml(XmlReader reader)
        {
            // Loops over nodes until the end tag RegionSelectionSizeOrArea, the name WriteXml
            // writes. Children are matched by name, so their order does not matter; unknown
            // elements are passed over, and absent ones leave the current value.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (reader.Name)
                            {
                                case "CheckWidth":
                                    // bool.Parse accepts "True" or "False" in any letter case and
                                    // throws on other text, as Double.Parse below does on
                                    // non-numeric text.
                                    CheckWidth = bool.Parse(reader.ReadString());
                                    break;
                                case "MinWidth":
                                    MinWidth = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "MaxWidth":
                                    MaxWidth = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "CheckHeight":
                                    CheckHeight = bool.Parse(reader.ReadString());
                                    break;
                                case "MinHeight":
                                    MinHeight = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "MaxHeight":
                                    MaxHeight = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "CheckArea":
                                    CheckArea = bool.Parse(reader.ReadString());
                                    break;
                                case "MinArea":
                                    MinArea = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "MaxArea":
                                    MaxArea = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                            }

                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            if (reader.Name == "RegionSelectionSizeOrArea")
                            {
                                // Reading past the closing tag leaves the reader positioned after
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
            // Flags are written as "True" or "False", and bounds in round-trip "R" format with
            // invariant culture, so ReadXml restores the same values on any locale; for example
            // MinArea 12.5 is written as "12.5", never "12,5".
            writer.WriteElementString("CheckWidth", CheckWidth.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MinWidth", MinWidth.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxWidth", MaxWidth.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("CheckHeight", CheckHeight.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MinHeight", MinHeight.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxHeight", MaxHeight.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("CheckArea", CheckArea.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MinArea", MinArea.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxArea", MaxArea.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
