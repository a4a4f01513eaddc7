/*
 * Replaces processData.InputRegion with a shape derived from it, such as an enclosing circle,
 * using HALCON's ShapeTrans with the enum name of Shape. With FullSelection the whole region
 * becomes one shape. Otherwise the region is split into connected components, each non-empty
 * component is transformed, and the results are united. An empty input region is left unchanged.
 * Settings are change-notifying properties for a WPF user control and are saved and restored as
 * XML.
 */
using System.Text;
using System.Windows;
using HalconDotNet;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
using WELRORA.Halcon.PatternRecognition.Services;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using System.Globalization;

namespace WELRORA.Halcon.PatternRecognition
{
    /// <summary>
    /// Transform region i.e. make a circle out of it
    /// </summary>
    public class TransformRegionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Defaults to outer_circle; the enum member name is passed straight to ShapeTrans.
        /// </summary>
        private ENShapeTypes _shape = ENShapeTypes.outer_circle;

        /// <summary>
        /// When <c>true</c> the whole input region is transformed at once; 
        /// when <c>false</c> each connected component is transformed separately
        /// and the results are united.
        /// </summary>
        private bool _fullSelection = true;

        /// <summary>
        /// Not part of Clone or the XML elements.
        /// </summary>
        private ENListeningModes _listenMode;

        #region Critical piece of parameters

        public ENShapeTypes Shape
        {
            get
            {
                return _shape;
            }

            set
            {
                if (_shape != value)
                {
                    _shape = value;
                    OnPropertyChanged("Shape");
                }
            }
        }

        public bool FullSelection
        {
            get
            {
                return _fullSelection;
            }

            set
            {
                if (_fullSelection != value)
                {
                    _fullSelection = value;
                    OnPropertyChanged("FullSelection");
                }
            }
        }
        #endregion


        public ENListeningModes ListenMode
        {
            get
            {
                return _listenMode;
            }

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
        /// Handles the command (e.g. thresholding, transforming to inner rectangle1)
        /// </summary>
        /// <param name="processData">Processed data (this may be updated)</param>
        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress(string.Format("Execute Transform Region: {0}", this.ToString()));

            #region Apply image processing

            // Work happens only for a non-empty region; otherwise InputRegion is left exactly as
            // it was.
            if (!processData.IsRegionEmpty(processData.InputRegion))
            {
                if (FullSelection)
                {
                    HObject transformedImage;
                    // One shape is produced for the whole region. For example, with outer_circle,
                    // two separate blobs yield a single circle enclosing both.
                    HOperatorSet.ShapeTrans(processData.InputRegion, out transformedImage, Shape.ToString());
                    processData.InputRegion = transformedImage;
                }
                else // A Connection/ShapeTrans/Union1 set to get the rounded edges of all connected component in the input region
                {
                        // Split regions
                        HObject splittedImage;
                        // Connection splits the region into its connected components, so each blob
                        // can be transformed on its own.
                        HOperatorSet.Connection(processData.InputRegion, out splittedImage);

                        // Are there any regions? Then continue
                        if (splittedImage != null)
                        {
                            HTuple count = 0;
                            // Receives the number of components, which bounds the selection loop.
                            HOperatorSet.CountObj(splittedImage, out count);

                            // Add (transformed) regions to unified image
                            HObject unifiedImage = null;
                            // HALCON object indices start at 1, so with count 3 the loop selects
                            // components 1, 2 and 3.
                            for (HTuple i = 1; i <= count; i++)
                            {
                                Trace.WriteLine("Show index" + i + " of " + count);

                                HObject SelectedImage;
                                // Picks the i-th component out of the split set.
                                HOperatorSet.SelectObj(splittedImage, out SelectedImage, i);

                                if (SelectedImage != null)
                                {
                                    if (!(processData.IsRegionEmpty(SelectedImage)))
                                    {
                                        // The selected component is replaced by its transformed
                                        // shape before being merged.
                                        HOperatorSet.ShapeTrans(SelectedImage, out SelectedImage, Shape.ToString());

                                        // The first component seeds the accumulator via Union1,
                                        // because unifiedImage is still null; later components are
                                        // merged into it with Union2.
                                        if (i == 1)
                                        {
                                            HOperatorSet.Union1(SelectedImage, out unifiedImage);
                                        }
                                        else
                                        {
                                            HOperatorSet.Union2(unifiedImage, SelectedImage, out unifiedImage);
                                        }
                                    }
                                }
                            }

                            // The united shapes replace the original region, so overlapping
                            // transformed shapes merge into one region.
                            processData.InputRegion = unifiedImage;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Only Shape is reported; FullSelection does not appear in the text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Transform to {0}", Shape));
            return sb.ToString();
        }

        /// <summary>
        /// Copies Shape and FullSelection into a new instance.
        /// </summary>
        public IImageProcessingCommand Clone()
        {
            return new TransformRegionImageProcessingCommand() 
            { 
                Shape = this.Shape ,
                FullSelection = this.FullSelection
            };
        }

        public UIElement GetUserControl()
        {
            return new UserControlTransformShape() { DataContext = this };
        }

        #endregion

        /// <summary>
        /// Reads the XML definition of this instance
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads Shape and FullSelection until the closing
            // TransformRegionImageProcessingCommand element; an unknown shape name or non-boolean
            // text throws.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Shape":
                                Shape = (ENShapeTypes)System.Enum.Parse(typeof(ENShapeTypes), reader.ReadString());
                                break;
                            case "FullSelection":
                                FullSelection = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        if (reader.Name == "TransformRegionImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the XML definition of this instance
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);

            writer.WriteElementString("Shape", Shape.ToString());
            // Written as "True" or "False", which bool.Parse in ReadXml accepts.
            writer.WriteElementString("FullSelection", FullSelection.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }
    }
}
