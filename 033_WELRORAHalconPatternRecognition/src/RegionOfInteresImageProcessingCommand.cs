#region usings

using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using HalconDotNet;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.UtilsManaged;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using WELRORA.UtilsManaged45;

#endregion

namespace WELRORA.Halcon.PatternRecognition
{
    /// <summary>
    /// ImageProcessingCommand to select a region of interest (roi).
    /// </summary>
    public class RegionOfInteresImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        private double _row1;

        /// <summary>
        /// Gets or sets the row1 of the rectangle (upper left corner for y).
        /// </summary>
        /// <value>
        /// The row1.
        /// </value>
        public double Row1
        {
            get { return _row1; }
            set
            {
                if (_row1 != value)
                {
                    _row1 = value;
                    OnPropertyChanged("Row1");
                }
            }
        }

        private double _col1;

        /// <summary>
        /// Gets or sets the col1 of the rectangle (upper left corner for x).
        /// </summary>
        /// <value>
        /// The col1.
        /// </value>
        public double Col1
        {
            get { return _col1; }
            set
            {
                if (_col1 != value)
                {
                    _col1 = value;
                    OnPropertyChanged("Col1");
                }
            }
        }

        private double _row2;

        /// <summary>
        /// Gets or sets the row2 of the rectangle (lower right corner for y).
        /// </summary>
        /// <value>
        /// The row2.
        /// </value>
        public double Row2
        {
            get { return _row2; }
            set
            {
                if (_row2 != value)
                {
                    _row2 = value;
                    OnPropertyChanged("Row2");
                }
            }
        }

        private double _col2;

        /// <summary>
        /// Gets or sets the col2 of the rectangle (lower right corner for x).
        /// </summary>
        /// <value>
        /// The col2.
        /// </value>
        public double Col2
        {
            get { return _col2; }
            set
            {
                if(_col2 != value)
                {
                    _col2 = value;
                    OnPropertyChanged("Col2");
                }
            }
        }

  
        /// <summary>
        /// Stored in degrees despite its description; it is converted to radians before generating
        /// the rectangle.
        /// </summary>
        private double _rotation;

        /// <summary>
        /// Gets or sets the rotation in radiant.
        /// </summary>
        /// <value>
        /// The rotation in radiant.
        /// </value>
        public double Rotation
        {
            get { return _rotation; }
            set
            {
                if (_rotation != value)
                {
                    _rotation = value;
                    OnPropertyChanged("Rotation");
                }
            }
        }

        /// <summary>
        /// Defaults to true, so a new region of interest replaces the region rather than extending
        /// it.
        /// </summary>
        private bool _substract = true;

        /// <summary>
        /// The region is substracted (true) or added (false) to the already defined region 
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

        private ENListeningModes _listenMode;
        /// <summary>
        /// Gets or sets if the values are syncronized with an .Script.
        /// </summary>
        /// <value>
        /// The listening mode.
        /// </value>
        public ENListeningModes ListenMode
        {
            get { return _listenMode; }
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
        /// Gets the UserControl to customize the command parameters.
        /// </summary>
        /// <returns></returns>
        public UIElement GetUserControl()
        {
            UserControlRegionOfInterest _userControl = new UserControlRegionOfInterest();
            _userControl.DataContext = this;

            return _userControl;
        }

        /// <summary>
        /// Handles the image processing data.
        /// </summary>
        /// <param name="processData">The process data.</param>
        /// <param name="service">The _halcon view area draw service.</param>
        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress(string.Format("Execute Region of interest: {0}", this.ToString()));

            HObject regionOfInterest = null;

            // Despite the names, width is half the row span and height half the column span; e.g.
            // Row1 10, Row2 50, Col1 20, Col2 80 gives center (30, 50), width 20, height 30.
            double width = (this.Row2 - this.Row1) / 2;
            double height = (this.Col2 - this.Col1) / 2;
            double center_row = this.Row1 + width;
            double center_column = this.Col1 + height;

            Trace.WriteLine(string.Format("Center row {0}, col {1}, width {2}, height {3}, rotation {4}", center_row, center_column, width, height, this.Rotation));

            // GenRectangle2 takes the half-length along the column axis first, then the row axis,
            // hence height before width.
            HOperatorSet.GenRectangle2(out regionOfInterest, center_row, center_column, SiUnitsBase.RadiansFromDegrees(this.Rotation), height, width);

            if (regionOfInterest != null)
            {
                if (this.Substract)
                {
                    // In this mode the rectangle replaces the input region and the reduced image
                    // is cut down further, never grown.
                    processData.InputRegion = regionOfInterest;
                    HObject newRegion;
                    HOperatorSet.ReduceDomain(processData.ReducedProcessedImage, regionOfInterest, out newRegion);
                    processData.ReducedProcessedImage = newRegion;

                }
                else
                {


                    // Nothing is added when there is no existing region, leaving both region and
                    // image unchanged.
                    if (processData.IsRegionEmpty(processData.InputRegion))
                    {
                        return;
                    }

                    HObject unionRegion;

                    HOperatorSet.Union2(regionOfInterest, processData.InputRegion, out unionRegion);

                    
                    if (processData.IsRegionEmpty(unionRegion))
                    {
                        return;
                    }

                    processData.InputRegion = unionRegion;
                    HObject ipr;
                    // The union is applied to the unreduced image so the domain can grow beyond
                    // the earlier reduction.
                    HOperatorSet.ReduceDomain(processData.UnreducedProcessedImage, processData.InputRegion, out ipr);
                    processData.ReducedProcessedImage = ipr;
                    
                }                
            }
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        /// <returns>
        /// A String that represents the current Object.
        /// </returns>
        public override string ToString()
        {
            StringBuilder _builder = new StringBuilder();

            _builder.Append(string.Format("Row 1={0}, col 1={1}, row 2={2}, col 2={3}, rot={4}, substract={5}", this.Row1, this.Col1, this.Row2, this.Col2, this.Rotation, this.Substract));

            return _builder.ToString();
        }

        /// <summary>
        /// Return a deep clone of this object.
        /// </summary>
        /// <returns></returns>
        public IImageProcessingCommand Clone()
        {
            // ListenMode is not copied; the clone gets its default.
            return new RegionOfInteresImageProcessingCommand()
            {
                Row1 = this.Row1,
                Col1 = this.Col1,
                Row2 = this.Row2,
                Col2 = this.Col2,
                Rotation = Rotation,
                Substract = this.Substract
            };
        }

        #endregion IImageProcessingCommand

        #region ixml serializable implementation

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized. </param>
        public override void ReadXml(XmlReader reader)
        {

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // - Deal with Element node types only.
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case "Row1":
                                this.Row1 = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;

                            case "Col1":
                                this.Col1 = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;

                            case "Row2":
                                this.Row2 = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;

                            case "Col2":
                                this.Col2 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "Rotation":
                                this.Rotation = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "Substract":
                                this.Substract = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;

                    // - Look for the end of the command node.
                    case XmlNodeType.EndElement:
                        // Reading stops right after this command's end tag so the enclosing list
                        // reader continues with the next command.
                        if (reader.Name == "RegionOfInteresImageProcessingCommand")
                        {
                            // - Bump past the node and we're done.
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }


        }



        /// <summary>
        /// Generates an <see cref="T:System.Xml.XmlWriter"/> for ImageProcessingProgram.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized. </param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);

            // The round-trip format with InvariantCulture matches the InvariantCulture parsing in
            // ReadXml.
            writer.WriteElementString("Row1", this.Row1.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Col1", this.Col1.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Row2", this.Row2.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Col2", this.Col2.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Rotation", this.Rotation.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Substract", this.Substract.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }

        #endregion
    }
}
