/*
 * Rescales the current region so that its axis-parallel bounding box takes the configured Width
 * and Height in pixels, around the box's centre. HandleImageProcessingCommand measures the box,
 * builds a scaling matrix about its centre and transforms InputRegion with it. It then reduces the
 * unreduced processed image to the new region, so ReducedProcessedImage and InputRegion match.
 * Width and Height are bindable properties, copied by Clone and written by WriteXml as round-trip
 * invariant-culture text that ReadXml parses back.
 */
using System;
using HalconDotNet;
using System.Xml;
using System.Globalization;
using System.Windows;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
namespace WELRORA.Halcon.PatternRecognition
{
    public class ResizeRegionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
         private double _width;
        private double _height;
        private ENListeningModes _listenMode;
        public double Width {
            get {
                return _width;
            }
            set {
                if (_width != value) {
                    _width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        public double Height {
            get {
                return _height;
            }
            set {
                if (_height != value) {
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }
        }

        public ENListeningModes ListenMode {
            get {
                return _listenMode;
            }
            set {
                if (_listenMode != value) {
                    _listenMode = value;
                    OnPropertyChanged("ListenMode");
                }
            }
        }

        public IImageProcessingCommand Clone()
        {
            ResizeRegionImageProcessingCommand clone = new ResizeRegionImageProcessingCommand();
            clone.Width = this.Width;
            clone.Height = this.Height;

            return clone;
        }

        public UIElement GetUserControl()
        {
            return new UserControlResizeRegion()
            {
                DataContext = this
            };
        }

        public override void HandleImageProcessingCommand(ImageProcessingData processData,Services.HalconViewAreaDrawService service)
        {
            WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("Execute resize region: {0}",this));
            // A null data object or an empty region ends the command with both InputRegion and
            // ReducedProcessedImage untouched.
            if (processData == null || processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }
            HObject region;
            // The axis-parallel bounding box's diameter runs corner to corner, so its row and
            // column differences plus one give the box's extent in pixels.
            HOperatorSet.ShapeTrans(processData.InputRegion, out region, "rectangle1");
            HTuple r1, c1, r2, c2, diameter;
            HOperatorSet.DiameterRegion(region, out r1, out c1, out r2, out c2, out diameter);

            HTuple row, column, area;
            // The box's area centre is the fixed point of the scaling, so the region grows or
            // shrinks around it instead of around the image origin.
            HOperatorSet.AreaCenter(region, out area, out row, out column);

            // The diameter can run along either diagonal, so Abs makes the extent independent of
            // which corner comes first, and +1 counts both end pixels. Example: a box from row 10
            // to 29 and column 5 to 44 gives h = 20 and w = 40.
            System.Int32 w = System.Math.Abs((Int32)(c2 - c1)) + 1;
            System.Int32 h = System.Math.Abs((Int32)(r2 - r1)) + 1;
         
            HHomMat2D resizeTransformation= new HHomMat2D();
            // The first factor scales rows and the second scales columns, with the fixed point
            // given as row, column. For the 20 by 40 box above with Width 80 and Height 10, the
            // factors are 10/20 = 0.5 for rows and 80/40 = 2 for columns.
            resizeTransformation = resizeTransformation.HomMat2dScale(this.Height/h, this.Width/w, row.D, column.D);

            HObject outputRegion;
            // Nearest-neighbour interpolation keeps the transformed region on whole pixels.
            HOperatorSet.AffineTransRegion(processData.InputRegion, out outputRegion, resizeTransformation, "nearest_neighbor");
            HObject reducedImage;
            // The domain is cut from the unreduced image, not from the current reduced one, so an
            // enlarged region can take in pixels that an earlier reduction had left out.
            HOperatorSet.ReduceDomain(processData.UnreducedProcessedImage, outputRegion, out reducedImage);

            // Both outputs are set together, so later commands see the resized region and the
            // image domain that matches it.
            processData.InputRegion = outputRegion;
            processData.ReducedProcessedImage = reducedImage;
        }


        public override string ToString()
        {
            return string.Format("Resize region to a width of {0} pixels" +
                " and a height of {1} pixels.", this.Width, this.Height);
            }

        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Width":
                                this.Width = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;
                            case "Height":
                                this.Height = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "ResizeRegionImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public override void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("Width", Width.ToString("R",CultureInfo.InvariantCulture));
            writer.WriteElementString("Height", Height.ToString("R",CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
