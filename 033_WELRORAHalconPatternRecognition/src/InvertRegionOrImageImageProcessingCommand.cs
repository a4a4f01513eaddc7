#region usings

using System.Text;
using System.Windows;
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
    /// Class to invert the actual grey image or the actual region.
    /// </summary>
    public class InvertRegionOrImageImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {

        /// <summary>
        /// True inverts grey values of both images; false removes the current region from the image
        /// domain instead.
        /// </summary>
        private bool _image;

        /// <summary>
        /// If true an image is surrounded by the selected region inverted
        /// </summary>
        public bool Image
        {
            get { return _image; }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        private ENListeningModes _listenMode;
        /// <summary>
        /// Gets or sets if the values are syncronized with an .Script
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



        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="invertImage"></param>
        public InvertRegionOrImageImageProcessingCommand(bool invertImage = true)
        {
            this.Image = invertImage;
        }

        #endregion


        /// <summary>
        /// Handles the image processing data.
        /// </summary>
        /// <param name="processData">The process data.</param>
        /// <param name="service">The _halcon view area draw service.</param>
        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress(string.Format("Execute invert: {0}", this.ToString()));

            if (this.Image)
            {
                HObject invertedRegion = null, invertedUnreducedImage = null;

                // Both the reduced and the unreduced image are inverted so later steps working on
                // either stay consistent.
                HOperatorSet.InvertImage(processData.ReducedProcessedImage, out invertedRegion);
                HOperatorSet.InvertImage(processData.UnreducedProcessedImage, out invertedUnreducedImage);

                processData.ReducedProcessedImage = invertedRegion;
                processData.UnreducedProcessedImage = invertedUnreducedImage;
            }
            else
            {
                HObject differencedImage;

                // The result is the image domain minus the input region, and it becomes the new
                // input region.
                HOperatorSet.Difference(processData.ReducedProcessedImage, processData.InputRegion, out differencedImage);

                processData.InputRegion = differencedImage;
            }


        }

        /// <summary>
        /// Gets the UserControl to customize the command parameters.
        /// </summary>
        /// <returns></returns>
        public UIElement GetUserControl()
        {
            UserControlInvert _userControl = new UserControlInvert();
            _userControl.DataContext = this;
            return _userControl;
        }


        /// <summary>
        /// Returns an readable presentation for this image processing command.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder _builder = new StringBuilder();

            

            if (this.Image)
            {
                _builder.Append("Image");
            }
            else
            {
                _builder.Append("Region");
            }

            return _builder.ToString();
        }


        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public IImageProcessingCommand Clone()
        {
            // ListenMode is not copied; the clone gets its default.
            return new InvertRegionOrImageImageProcessingCommand()
            {
                Image = this.Image                
            };
        }


        #region ixml serializable implementation

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized. </param>
        public override void ReadXml(XmlReader reader)
        {

            // Reading stops right after this command's end tag so the enclosing list reader
            // continues with the next command.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // - Deal with Element node types only.
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case "Image":
                                this.Image = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;

                    // - Look for the end of the command node.
                    case XmlNodeType.EndElement:
                        if (reader.Name == "InvertRegionOrImageImageProcessingCommand")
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

            // Written with bool.ToString, i.e. "True"/"False", which bool.Parse accepts on load.
            writer.WriteElementString("Image", this.Image.ToString());

            writer.WriteEndElement();
        }

        #endregion
                
    }
}
