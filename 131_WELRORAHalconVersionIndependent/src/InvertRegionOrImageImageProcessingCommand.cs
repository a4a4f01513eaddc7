/*
 * A pipeline command that inverts either the image or a region, depending on Image, with an option
 * to use the currently remembered region. When executed, it reports progress and passes itself and
 * the processing data to the version-specific executor. Its settings are edited through a user
 * control bound to the command. They are stored as a flat XML element named after the type, which
 * is the name ImageProcessingProgram matches when loading.
 */
using System.Windows;
using System.Xml;
using System.Text;
using System.Linq;
using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;
using System.Globalization;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
        public class InvertRegionOrImageImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
        {
            /// <summary>
            /// When true the image is inverted; when false a region is inverted.
            /// </summary>
            private bool _image;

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
            private bool _useCurrentlyRememberedRegion;

            public bool UseCurrentlyRememberedRegion
            {
                get { return _useCurrentlyRememberedRegion; }
                set
                {
                    if (_useCurrentlyRememberedRegion != value)
                    {
                        _useCurrentlyRememberedRegion = value;
                        OnPropertyChanged("UseCurrentlyRememberedRegion");
                    }
                }
            }

            /// <summary>
            /// The default is true, so the parameterless form used by ImageProcessingProgram and
            /// Clone starts in image mode until ReadXml or an initializer changes it.
            /// </summary>
            public InvertRegionOrImageImageProcessingCommand(bool invertImage=true)
            {
                Image = invertImage;
            }

            /// <summary>
            /// Only the processing data is forwarded; the executor returned by
            /// HalconVersionIndependent does the inversion.
            /// </summary>
            public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
            {
            Utils.ReportProgress(string.Format("Execute invert: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().InvertRegionOrImageExecute(this, idprocessData);
            }

            /// <summary>
            /// Each call creates a new control whose DataContext is this instance, so edits in the
            /// control change the command directly.
            /// </summary>
            public UIElement GetUserControl()
            {
                return new UserControlInvert { DataContext = this };
            }
            public override string ToString()
            {
                var builder = new StringBuilder();

                if (Image)
                {
                    builder.Append("Image");
                }
                else
                {
                    builder.Append("Region");
                    builder.Append("Use rembered region");
                }
                return builder.ToString();
            }

            #region IClone
            /// <summary>
            /// Copies both settings into a new, independent command.
            /// </summary>
            public IImageProcessingCommand Clone()
            {
                return new InvertRegionOrImageImageProcessingCommand { Image = this.Image, UseCurrentlyRememberedRegion = this.UseCurrentlyRememberedRegion };
            }
            #endregion
            #region xml stuff
            /// <summary>
            /// Expects the reader on this command's start element. It returns after consuming the
            /// matching end element, and unknown child elements are ignored. Settings missing from
            /// the XML keep their current values.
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
                                case "Image":
                                    // bool.Parse accepts only "True" or "False", ignoring case,
                                    // and throws FormatException on other text.
                                    Image = bool.Parse(reader.ReadString());
                                    break;
                                case "UseCurrentlyRememberedRegion":
                                    UseCurrentlyRememberedRegion = bool.Parse(reader.ReadString());
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Leaving here hands the reader back to ImageProcessingProgram at the
                            // next sibling element.
                            if (reader.Name == "InvertRegionOrImageImageProcessingCommand")
                            {
                                reader.ReadEndElement();
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            /// <summary>
            /// The booleans are written with the invariant culture as "True" or "False", which
            /// bool.Parse in ReadXml reads back.
            /// </summary>
            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement(GetType().Name);
            writer.WriteElementString("Image", Image.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("UseCurrentlyRememberedRegion", UseCurrentlyRememberedRegion.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            #endregion
        }
}
