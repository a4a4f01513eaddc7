/*
 * Holds the settings of one erosion step and runs it through the registered Halcon executor. Like
 * the other commands, it has bindable properties, a progress report, a copy method and XML
 * storage. All three sizes are kept and saved whatever StructElement says; only ToString limits
 * itself to the sizes that apply. ReadXml and Clone both go through the setters, so a size outside
 * the allowed range cannot reach the command by either path.
 */
using System;
using System.Globalization;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// Shrinks regions with either a rectangle of Width by Height or a circle of Diameter,
    /// selected by StructElement (the counterpart of the dilation step).
    /// </summary>
    public class ErosionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// The default is Rectangle, the first member, so a new command erodes with an 11 by 11
        /// rectangle.
        /// </summary>
        private ENStructuringElements _structElement;
        public ENStructuringElements StructElement
        {
            get { return _structElement; }
            set { if (_structElement != value) { _structElement = value; OnPropertyChanged(nameof(StructElement)); } }
        }

        /// <summary>Sizes are kept between 0.5 and 511, as for dilation; other values are ignored.</summary>
        private double _width = 11.0;
        public double Width
        {
            get { return _width; }
            // A rejected value leaves the old size and raises no PropertyChanged: setting 600 or
            // 0.2 keeps 11.
            set { if (_width != value && value >= 0.5 && value <= 511) { _width = value; OnPropertyChanged(nameof(Width)); } }
        }

        private double _height = 11.0;
        public double Height
        {
            get { return _height; }
            set { if (_height != value && value >= 0.5 && value <= 511) { _height = value; OnPropertyChanged(nameof(Height)); } }
        }

        private double _diameter = 3.5;
        public double Diameter
        {
            get { return _diameter; }
            set { if (_diameter != value && value >= 0.5 && value <= 511) { _diameter = value; OnPropertyChanged(nameof(Diameter)); } }
        }

        public System.Windows.UIElement GetUserControl()
        {
            return new ImageProcessingCommandUserInterfaces.UserControlErosion() { DataContext = this };
        }

        /// <summary>
        /// Needs a registered Halcon plug-in, because GetHalconExecuteImageProcessing returns null
        /// until SetHalconVersionDependent has been called.
        /// </summary>
        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(string.Format("Execute erosion: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().ErosionExecute(this, idprocessData);
        }

        public override string ToString()
        {
            // For example, Circle with the default diameter gives "Structuring element=Circle,
            // diameter=3.5", with width and height left out.
            return StructElement == ENStructuringElements.Rectangle
                ? string.Format("Structuring element={0}, width={1}, height={2}", StructElement,
                    Width.ToString(CultureInfo.InvariantCulture), Height.ToString(CultureInfo.InvariantCulture))
                : string.Format("Structuring element={0}, diameter={1}", StructElement, Diameter.ToString(CultureInfo.InvariantCulture));
        }

        public IImageProcessingCommand Clone()
        {
            return new ErosionImageProcessingCommand() { StructElement = StructElement, Width = Width, Height = Height, Diameter = Diameter };
        }

        /// <summary>
        /// A stored size outside 0.5..511 still parses, but the setter drops it, so the default or
        /// earlier value stays. Unknown elements are ignored, and reading stops after this class's
        /// closing tag has been consumed.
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
                            case "StructElement": StructElement = (ENStructuringElements)Enum.Parse(typeof(ENStructuringElements), reader.ReadString()); break;
                            case "Width": Width = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                            case "Height": Height = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                            case "Diameter": Diameter = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "ErosionImageProcessingCommand")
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
            // The enum is written by name, and Enum.Parse in ReadXml turns that name back into the
            // value, so renaming a member breaks stored programs.
            writer.WriteElementString("StructElement", StructElement.ToString());
            writer.WriteElementString("Width", Width.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Height", Height.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Diameter", Diameter.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
