/*
 * Holds the settings of a dilation step: the structuring element kind, the rectangle Width and
 * Height or the Diameter, and whether the currently remembered region is used. The setters keep
 * sizes between 0.5 and 511 by ignoring other values. HandleImageProcessingCommand logs the
 * settings and passes this instance to the Halcon executor, and ReadXml/WriteXml store all five
 * values under an element named after the class.
 */
using System;
using System.Linq;
using System.Text;
using WELRORA.UtilsManaged;

using System.Xml;
using System.Globalization;

namespace WELRORA.Halcon.VersionIndependent
{
    #region We base class (previously in Sigma100, SigmaXLib)

    #region Dilation
    
        public class DilationImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Decides which sizes apply: Rectangle uses Width and Height, and any other element uses
        /// Diameter, as ToString shows.
        /// </summary>
        private ENStructuringElements _structElement;
        public ENStructuringElements StructElement
        {
            get { return _structElement; }
            set { if (_structElement != value) { _structElement = value; OnPropertyChanged(nameof(StructElement)); } }
        }


        /// <summary>
        /// Width and Height start at 11 and Diameter at 3.5. All three are kept whatever
        /// StructElement is, so switching the element kind back restores the earlier sizes.
        /// </summary>
        private double _width = 11.0; // double  SigmaViewModel dependencies
        public double Width
        {
            get { return _width; }
            // A value below 0.5 or above 511 is ignored without error; setting 600 leaves 11 in
            // place. The same holds for Height, for Diameter and for values read from XML.
            set { if (_width != value && value >= 0.5 && value <= 511) { _width = value; OnPropertyChanged(nameof(Width)); } }
        }

        private double _height = 11.0; // double  SigmaViewModel dependencies
        public double Height
        {
            get { return _height; }
            set { if (_height != value && value >= 0.5 && value <= 511) { _height = value; OnPropertyChanged(nameof(Height)); } }
        }

        private double _diameter=3.5;
        public double Diameter
        {
            get { return _diameter; }
            set { if (_diameter != value && value >= 0.5 && value <= 511) { _diameter = value; OnPropertyChanged(nameof(Diameter)); } }
        }

        private bool _useCurrentlyRememberedRegion;
        public bool UseCurrentlyRememberedRegion
        {
            get { return _useCurrentlyRememberedRegion; }
            set { if (_useCurrentlyRememberedRegion != value) { _useCurrentlyRememberedRegion = value; OnPropertyChanged(nameof(UseCurrentlyRememberedRegion)); } }
        }

        public System.Windows.UIElement GetUserControl()
        {
            ImageProcessingCommandUserInterfaces.UserControlDilation iceeo = new ImageProcessingCommandUserInterfaces.UserControlDilation() { DataContext = this };

            return iceeo;
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(string.Format("Execute dilation: {0}", this.ToString()));

            HalconVersionIndependent.GetHalconExecuteImageProcessing().DilationExecute(this, idprocessData);
        }

        #region IImageProcessingCommand Members

        /// <summary>
        /// For a Circle with Diameter 3.5 and the flag false, this yields "Use currently remembered
        /// region=False,Structuring element=Circle, diameter=3.5". Sizes print in invariant
        /// culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("Use currently remembered region={0},", this.UseCurrentlyRememberedRegion));

            if (this.StructElement == ENStructuringElements.Rectangle)
                sb.Append(string.Format("Structuring element={0}, width={1}, height={2}",
                    this.StructElement, this.Width.ToString(CultureInfo.InvariantCulture), this.Height.ToString(CultureInfo.InvariantCulture)));
            else
                sb.Append(string.Format("Structuring element={0}, diameter={1}",
                    this.StructElement, this.Diameter.ToString(CultureInfo.InvariantCulture)));

            return sb.ToString();
        }


        public IImageProcessingCommand Clone()
        {
            // Assigns through the setters; the source sizes already lie within 0.5..511, so each
            // value carries over.
            DilationImageProcessingCommand icmd = new DilationImageProcessingCommand()
            {
                StructElement = this.StructElement,
                Width = this.Width,
                Height = this.Height,
                Diameter = this.Diameter,
                UseCurrentlyRememberedRegion=this.UseCurrentlyRememberedRegion
            };

            return icmd;
        }

        #endregion

        #region XML serialization

            public override void ReadXml(XmlReader reader)
            {
                // Unknown element names are not acted on, but the loop still steps into them node
                // by node. Reading stops at the DilationImageProcessingCommand end tag.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                // Enum.Parse is case-sensitive here and throws ArgumentException
                                // on any name that is not in ENStructuringElements.
                                case "StructElement": StructElement = (ENStructuringElements)Enum.Parse(typeof(ENStructuringElements), reader.ReadString()); break;
                                case "Width": Width = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                                case "Height": Height = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                                case "Diameter": Diameter = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                                case "UseCurrentlyRememberedRegion": UseCurrentlyRememberedRegion = bool.Parse(reader.ReadString()); break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == "DilationImageProcessingCommand")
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
                writer.WriteElementString("StructElement", StructElement.ToString());
                // R keeps full double precision, so the sizes read back exactly.
                writer.WriteElementString("Width", Width.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteElementString("Height", Height.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteElementString("Diameter", Diameter.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteElementString("UseCurrentlyRememberedRegion", UseCurrentlyRememberedRegion.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

        #endregion

    }
    #endregion

    #endregion
}
