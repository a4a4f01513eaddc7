/*
 * Holds an ordered list of image processing commands and stores it as XML, either in a file or as
 * a byte array built from an in-memory string. Writing emits a root element named after the
 * runtime type, which wraps an ImageProcessingCommandList element into which each command writes
 * itself. Reading clears the list, looks for that list element, and hands the reader to the static
 * ReadImageProcessingCommandsFromList. That helper creates a concrete command for each recognised
 * child element name and lets the command read its own content. The static read and write helpers
 * are also called by the shape-model subclass for both of its lists.
 */
#region usings

using HalconDotNet;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

#endregion

namespace WELRORA.Halcon.PatternRecognition
{
    #region class ImageProcessingProgram

    /// <summary>
    /// Class wich contains a list of image processing commands. 
    /// </summary>
    public class ImageProcessingProgram : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {

        #region IImageProcessingCommandList

        /// <summary>
        /// Gets or sets the image processing command list.
        /// </summary>
        /// <value>
        /// The image processing command list.
        /// </value>
        public BindingList<IImageProcessingCommand> ImageProcessingCommandList { get; set; }

        #endregion


        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageProcessingProgram"/> class.
        /// </summary>
        public ImageProcessingProgram()
        {
            // The list starts empty rather than null, so callers can add commands and WriteXml can
            // serialize a fresh instance without a null check; as a BindingList it raises
            // ListChanged for bound views when items are added or removed.
            ImageProcessingCommandList = new BindingList<IImageProcessingCommand>();
        }

        #endregion


        #region methods

        /// <summary>
        /// Saves the image processing program.
        /// </summary>
        /// <param name="pathFileName">Name of the path file.</param>
        public virtual void SaveImageProcessingProgram(string pathFileName)
        {
            // The progress message is reported before the file is opened, so it appears even if
            // creating the file then throws.
            Utils.ReportProgress(string.Format("Save Image Processing Program with file name {0}.", pathFileName));

            // XmlWriter.Create with a path creates or overwrites the file; disposing the writer at
            // the end of the using block flushes and closes it, so the file is complete only after
            // this block ends.
            using (XmlWriter writer = XmlWriter.Create(pathFileName, Utils.MyXmlWriterSettings))
            {
                this.WriteXml(writer);
            }
        }


        /// <summary>
        /// Loads the image processing program.
        /// </summary>
        /// <param name="pathFileName">Name of the path file.</param>
        public virtual void LoadImageProcessingProgram(string pathFileName)
        {

            // A missing file is silently ignored: nothing is reported and the current command list
            // stays as it was.
            if (File.Exists(pathFileName))
            {
                Utils.ReportProgress(string.Format("Load Image Processing Program from file name {0}.", pathFileName));

                using (XmlReader reader = XmlReader.Create(pathFileName))
                {
                    // ReadXml is virtual, so a subclass instance parses the file with its own
                    // override, not the base reader.
                    this.ReadXml(reader);
                }
            }
                

        }

        /// <summary>
        /// Saves the image processing program to byte array.
        /// </summary>
        /// <returns></returns>
        public virtual byte[] SaveImageProcessingProgramToByteArray()
        {
            StringBuilder _builder = new StringBuilder();

            // The writer must be disposed before _builder.ToString() is read, because XmlWriter
            // buffers output and only the flush on dispose guarantees the StringBuilder holds the
            // whole document.
            using (XmlWriter writer = XmlWriter.Create(_builder, Utils.MyXmlWriterSettings))
            {
                this.WriteXml(writer);
            }

            string startString = _builder.ToString();

            // If nothing reached the builder, null is returned instead of an empty array, so
            // callers must handle a null result.
            if (!string.IsNullOrEmpty(startString))
            {
                return Utils.StringToByteArray(startString);
            }

            return null;
        }

        /// <summary>
        /// Load an image processing by byte array.
        /// </summary>
        /// <param name="imageProcessingByteArray">ShapeModel.</param>
        public virtual void LoadImageProcessingProgramFromByteArray(byte[] imageProcessingByteArray)
        {
            // Unlike the subclass override, there is no null check on the array before it is
            // converted and parsed.
            string shapeModelString = Utils.ByteArrayToString(imageProcessingByteArray);

            using (StringReader stringReader = new StringReader(shapeModelString))
            {
                using (XmlReader reader = XmlReader.Create(stringReader))
                {
                    this.ReadXml(reader);
                }
            }
        }

        #endregion


        #region static methods

        
        /// <summary>
        /// Manages the importation of an collection of image processing commands.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="elementName">Name of the element node.</param>
        /// <returns></returns>
        public static BindingList<IImageProcessingCommand> ReadImageProcessingCommandsFromList(XmlReader reader, string elementName)
        {
            // primary guard
            if (reader == null)
                return null;

            // Commands are appended in the order their elements appear in the XML.
            BindingList<IImageProcessingCommand> returnValue = new BindingList<IImageProcessingCommand>();
            
            // - Loop until the XmlReader reports that there's nothing else to read.
            while (reader.Read())
            {
                // Only element starts and end tags are acted on; text, whitespace and other node
                // types fall through and are skipped by the next Read.
                switch (reader.NodeType)
                {
                    // - Deal with Element node types only.
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "elementName":

                                reader.ReadStartElement(elementName);

                                break;

                            // - Found our first custom data type.
                            case "AccessChannelImageProcessingCommand":

                                // Each case follows the same pattern: construct the concrete
                                // command, let it consume its own element up to its closing tag,
                                // then append it; a new element name needs its own case here to be
                                // read back.
                                AccessChannelImageProcessingCommand accessChannelImageProcessingCommand = new AccessChannelImageProcessingCommand();
                                accessChannelImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(accessChannelImageProcessingCommand);
                                break;

                            case "DilationImageProcessingCommand":

                                DilationImageProcessingCommand dilationImageProcessingCommand = new DilationImageProcessingCommand();
                                dilationImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(dilationImageProcessingCommand);

                                break;

                            case "EdgeFinderBasedonContrast":

                                EdgeFinderBasedonContrast edgeFinderBasedonContrast = new EdgeFinderBasedonContrast();
                                edgeFinderBasedonContrast.ReadXml(reader);
                                returnValue.Add(edgeFinderBasedonContrast);


                                break;

                            case "ErosionImageProcessingCommand":

                                ErosionImageProcessingCommand erosionImageProcessingCommand = new ErosionImageProcessingCommand();
                                erosionImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(erosionImageProcessingCommand);
                                break;

                            case "RegionOfInteresImageProcessingCommand":

                                RegionOfInteresImageProcessingCommand regionOfInteresImageProcessingCommand = new RegionOfInteresImageProcessingCommand();
                                regionOfInteresImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(regionOfInteresImageProcessingCommand);
                                break;

                            case "ThresholdImageProcessingCommand":

                                ThresholdImageProcessingCommand thresholdImageProcessingCommand = new ThresholdImageProcessingCommand();
                                thresholdImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(thresholdImageProcessingCommand);

                                break;


                            case "SmoothenImageProcessingCommand":

                                SmoothenImageProcessingCommand smoothenImageProcessingCommand = new SmoothenImageProcessingCommand();
                                smoothenImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(smoothenImageProcessingCommand);
                                break;

                            case "AnisotropicDiffusionImageProcessingCommand":

                                AnisotropicDiffusionImageProcessingCommand anisotropicDiffusionImageProcessingCommand = new AnisotropicDiffusionImageProcessingCommand();
                                anisotropicDiffusionImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(anisotropicDiffusionImageProcessingCommand);

                                break;

                            case "InvertRegionOrImageImageProcessingCommand":

                                // The constructor argument true only sets the default; the
                                // command's ReadXml overwrites Image whenever the XML contains an
                                // Image element.
                                InvertRegionOrImageImageProcessingCommand invertImageProcessingCommand = new InvertRegionOrImageImageProcessingCommand(true);
                                
                                invertImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(invertImageProcessingCommand);

                                break;

                            case "ClosestRegionsToRowColumn":

                                ClosestRegionsToRowColumn regionToRowColumnFilter = new ClosestRegionsToRowColumn();
                                regionToRowColumnFilter.ReadXml(reader);
                                returnValue.Add(regionToRowColumnFilter);
                                break;

                            case "CircularityorRectangularityImageProcessingCommand":

                                CircularityorRectangularityImageProcessingCommand circularityorRectangularityImageProcessingCommand = new CircularityorRectangularityImageProcessingCommand();
                                
                                circularityorRectangularityImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(circularityorRectangularityImageProcessingCommand);
                                break;

                            case "TransformRegionImageProcessingCommand":

                                TransformRegionImageProcessingCommand transformRegionImageProcessingCommand = new TransformRegionImageProcessingCommand();

                                transformRegionImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(transformRegionImageProcessingCommand);

                                break;

                            case "RememberCurrentRegionImageProcessingCommand":

                                RememberCurrentRegionImageProcessingCommand rememberCurrentRegionImageProcessingCommand = new RememberCurrentRegionImageProcessingCommand();
                                returnValue.Add(rememberCurrentRegionImageProcessingCommand);
                                break;

                            case "FillUpShapeImageProcessingCommand":

                                FillUpShapeImageProcessingCommand fillUpShapeImageProcessingCommand = new FillUpShapeImageProcessingCommand();

                                fillUpShapeImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(fillUpShapeImageProcessingCommand);

                                break;

                            case "RegionSelectionSizeOrArea":

                                RegionSelectionSizeOrArea regionSelectionSizeOrArea = new RegionSelectionSizeOrArea();

                                regionSelectionSizeOrArea.ReadXml(reader);
                                returnValue.Add(regionSelectionSizeOrArea);

                                break;


                            case "SetColorImageProcessingCommand":

                                SetColorImageProcessingCommand setColorImageProcessingCommand = new SetColorImageProcessingCommand();

                                setColorImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(setColorImageProcessingCommand);

                                break;

                            case "ResizeRegionImageProcessingCommand":

                                ResizeRegionImageProcessingCommand resizeRegionImageProcessingCommand = new ResizeRegionImageProcessingCommand();

                                resizeRegionImageProcessingCommand.ReadXml(reader);
                                returnValue.Add(resizeRegionImageProcessingCommand);

                                break;

                            case "ShapeModel":

                                ShapeModel shapeModel = new ShapeModel();

                                shapeModel.ReadXml(reader);
                                returnValue.Add(shapeModel);

                                break;

                            default:

                                // Element names without a case, which includes the inner elements
                                // of commands, are handed to the helper together with the list's
                                // type.
                                XmlUtils.HandleUnhandledElement(reader, elementName, returnValue.GetType());
                                break;
                        }
                        break;

                    // - Look for the end of the list node.
                    case XmlNodeType.EndElement:
                        // End tags of other elements, such as those closing a command's fields,
                        // are ignored; only the closing tag whose name equals elementName ends the
                        // list.
                        if (reader.Name == elementName)
                        {

                            // - Bump past the node and we're done.
                            reader.ReadEndElement();
                            // This return is the normal exit and leaves the reader past the list's
                            // closing tag, so the caller's loop continues with the next sibling.
                            return returnValue;
                        }
                        break;
                }
            }
            // When the input ends before the list's closing tag, a new empty list is returned and
            // every command read so far is discarded.
            return new BindingList<IImageProcessingCommand>();
        }       

        /// <summary>
        /// Writes a list ImageProcessingCommands to the specified XmlWriter.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="imageProcessingCommandList">The image processing command list.</param>
        /// <returns></returns>
        public static void WriteImageProcessingCommandsFromList(XmlWriter writer, string elementName, BindingList<IImageProcessingCommand> imageProcessingCommandList)
        {
            // The wrapper element is written even for a null or empty list; with no content,
            // WriteEndElement produces a self-closing tag, which ReadXml skips through its
            // IsEmptyElement check.
            writer.WriteStartElement(elementName);

            if (imageProcessingCommandList != null && imageProcessingCommandList.Count > 0)
            {
                foreach (IImageProcessingCommand nextObject in imageProcessingCommandList)
                {
                    // The shown commands write an element named after their runtime type, and that
                    // name must match a case in ReadImageProcessingCommandsFromList for the
                    // command to be read back.
                    nextObject.WriteXml(writer);
                }
            }

            writer.WriteEndElement();
        }

        #endregion


        #region IXmlSerializable impelmentation


        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the XmlSchemaProviderAttribute to the class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized. </param>
        public virtual void ReadXml(XmlReader reader)
        {
            // The list is replaced before parsing, so a load never merges with existing commands,
            // and input without a non-empty ImageProcessingCommandList element yields an empty
            // list.
            ImageProcessingCommandList = new BindingList<IImageProcessingCommand>();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // - Deal with Element node types only.
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case "ImageProcessingCommandList":

                                // A self-closing list element has no end tag, so without this
                                // check the helper would read on past it to the end of the input.
                                if (!reader.IsEmptyElement)
                                {
                                    ImageProcessingCommandList = ImageProcessingProgram.ReadImageProcessingCommandsFromList(reader, "ImageProcessingCommandList");
                                }

                                break;
                        }
                        break;

                    // - Look for the end of the program node.
                    case XmlNodeType.EndElement:
                        // ReadEndElement does not end the loop; reading continues until
                        // reader.Read() returns false, so this method consumes the rest of the
                        // input.
                        if (reader.Name == "ImageProcessingProgram")
                        {
                            // - Bump past the node and we're done.
                            reader.ReadEndElement();
                        }
                        break;
                }
            }
        }



        /// <summary>
        /// Writes an object to its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized. </param>
        public virtual void WriteXml(XmlWriter writer)
        {
            // The root element is named after the runtime type, so a subclass that relied on this
            // method would write its own class name, not ImageProcessingProgram.
            writer.WriteStartElement(this.GetType().Name);

            // A null list writes no list element at all, which ReadXml reads back as an empty
            // list.
            if (ImageProcessingCommandList != null)
            {
                ImageProcessingProgram.WriteImageProcessingCommandsFromList(writer, "ImageProcessingCommandList", ImageProcessingCommandList);
            }

            writer.WriteEndElement();
        }

        #endregion

    }
    #endregion
}
