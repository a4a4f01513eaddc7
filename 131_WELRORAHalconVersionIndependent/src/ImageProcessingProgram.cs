/*
 * Holds an ordered, bindable list of image processing commands and moves it to and from XML,
 * either as a file or as a byte array. Saving wraps the list in a root element named after the
 * runtime type, and each command writes its own element. Loading walks the XML, maps each element
 * name to a concrete command type, creates that command and lets it read its own settings. After
 * every load, the static RememberRegionCommands collection is synced with the remember-region
 * commands in the loaded list. That collection is shared by all instances, and other commands look
 * up regions in it by GuID.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using WELRORA.Halcon.VersionIndependent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Text;

namespace WELRORA.Halcon.VersionIndependent
{

    /// <summary>
    /// Bindable through SimpleINotifyPropertyChangedImplementation and serializable through
    /// IXmlSerializable. ReadXml and WriteXml are virtual, so a derived program can extend the XML
    /// format.
    /// </summary>
    public class ImageProcessingProgram : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {

        /// <summary>
        /// Starts as null, but the constructor replaces it. It stays non-null unless a caller
        /// assigns null, in which case WriteXml omits the list element.
        /// </summary>
        private BindingList<IImageProcessingCommand> _imageProcessingCommandList=null;
        public BindingList<IImageProcessingCommand> ImageProcessingCommandList
        {
            get { return _imageProcessingCommandList; }
            // Raises the change notification on every assignment, even when the same reference is
            // set again. ReadXml assigns twice per load (an empty list first, then the read list),
            // so bound views are notified twice.
            set
            {
                _imageProcessingCommandList = value;
                OnPropertyChanged("ImageProcessingCommandList");
            }
        }

        /// <summary>
        /// Joins the folder and the fixed file name with the platform separator. For example,
        /// halconPath "out" gives "out" + separator + "halconresult.png".
        /// </summary>
        public static string GetDefaultResultFilePath(string halconPath)
        {
            return Path.Combine(halconPath, "halconresult.png");
        }

        /// <summary>
        /// Static, so every program instance in the process shares it. AddRememberRegionCommand
        /// keeps it free of duplicate GuIDs.
        /// </summary>
        public static AsyncObservableCollection<RememberNewCurrentRegionImageProcessingCommand> RememberRegionCommands { get; }
            = new AsyncObservableCollection<RememberNewCurrentRegionImageProcessingCommand>();

        public ImageProcessingProgram()
        {
            ImageProcessingCommandList = new BindingList<IImageProcessingCommand>();
        }

        /// <summary>
        /// Makes the shared collection match the RememberNewCurrentRegionImageProcessingCommand
        /// entries of the given list. Entries whose GuID is absent from the list are removed, and
        /// missing GuIDs are added. If the list is null, empty or has no such commands, the shared
        /// collection is left as it was.
        /// </summary>
        private static void UpdateRememberedRegionCommandsList(BindingList<IImageProcessingCommand> imageProcessingCommands)
        {
            if (imageProcessingCommands?.Count > 0)
            {
                var regionCommands = imageProcessingCommands.OfType<RememberNewCurrentRegionImageProcessingCommand>();
                if ((regionCommands != null) && (regionCommands.Count() > 0))
                {
                    // A lazy query, so it is evaluated again for every Contains check below.
                    var newguidquery = regionCommands.Select(rem => rem.GuID);
                    // delete
                    foreach (var delguid in RememberRegionCommands.Where(rem => !newguidquery.Contains(rem.GuID)).Select(rem => rem.GuID).ToList())
                    {
                        var n = RememberRegionCommands.FirstOrDefault(r => r.GuID == delguid);
                        if (n != null)
                        {
                            RemoveRememberRegionCommand(n);
                        }
                    }
                    // add
                    foreach (var newguid in newguidquery.ToList())
                    {
                        if (RememberRegionCommands.FirstOrDefault(r => r.GuID == newguid) == null)
                        {
                            // If the loaded list holds several commands with the same GuID, the
                            // first one is the one added.
                            AddRememberRegionCommand(regionCommands.FirstOrDefault(r => r.GuID == newguid));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the command only if no entry with the same GuID exists yet. The command must not be
        /// null, because its GuID is read.
        /// </summary>
        internal static void AddRememberRegionCommand(RememberNewCurrentRegionImageProcessingCommand command)
        {
            if (RememberRegionCommands.FirstOrDefault(r => r.GuID == command.GuID) == null)
            {
                RememberRegionCommands.Add(command);
            }
        }
        /// <summary>
        /// Counterpart to AddRememberRegionCommand. UpdateRememberedRegionCommandsList passes the
        /// instance it found in the collection itself.
        /// </summary>
        internal static void RemoveRememberRegionCommand(RememberNewCurrentRegionImageProcessingCommand command)
        {
            RememberRegionCommands.Remove(command);
        }

        #region File operations
        /// <summary>
        /// Reports progress, then creates or overwrites the file. Disposing the writer flushes the
        /// XML to disk.
        /// </summary>
        public void SaveImageProcessingProgram(string pathFileName)
        {
            Utils.ReportProgress(string.Format("Save image processing program as '{0}'", pathFileName));
            using (var localWriter = XmlWriter.Create(pathFileName, Utils.MyXmlWriterSettings))
            {
                WriteXml(localWriter);
            }
        }
        /// <summary>
        /// If the file does not exist, nothing happens: no progress is reported and the current
        /// command list is kept.
        /// </summary>
        internal void LoadImageProcessingProgram(string pathFileName)
        {
            if (File.Exists(pathFileName))
            {
                Utils.ReportProgress(string.Format("Load image processing program from '{0}'", pathFileName));
                using (var general_reader = XmlReader.Create(pathFileName))
                {
                    ReadXml(general_reader);
                }
            }
        }
        /// <summary>
        /// Serializes into an in-memory string instead of a file and converts it with
        /// Utils.StringToByteArray. Null is returned only when the XML string is empty.
        /// </summary>
        internal byte[] SaveImageProcessingProgramToByteArray()
        {

            StringBuilder s_builder = new StringBuilder();
            using (var programWriter= XmlWriter.Create(s_builder, Utils.MyXmlWriterSettings))
            {
                WriteXml(programWriter);

            }
            var strData = s_builder.ToString();
            if (!string.IsNullOrEmpty(strData))
            {
                return Utils.StringToByteArray(strData);
            }
            return null;
        }
        /// <summary>
        /// Inverse of SaveImageProcessingProgramToByteArray. The bytes are turned back into a
        /// string through the matching Utils helper before being parsed as XML.
        /// </summary>
        public void LoadImageProcessingProgramFromByteArray(byte[] imageProcessingByteArray)
        {
            using (var reader = new StringReader(Utils.ByteArrayToString(imageProcessingByteArray)))
            {
                using (var general_reader = XmlReader.Create(reader))
                {
                    ReadXml(general_reader);
                }
            }
        }

        #endregion

        #region Read/Write methods

        /// <summary>
        /// Expects the reader on the start element of the wrapper named elementName. Each child
        /// element is mapped by name to a new command, which reads its own settings. The method
        /// returns after consuming the matching wrapper end element. A null reader gives null, and
        /// a stream that ends before that end element gives an empty list.
        /// </summary>
        private static BindingList<IImageProcessingCommand> ReadImageProcessingCommandsFromList(XmlReader reader, string elementName)
        {
            if (reader == null)
            {
                return null;
            }
            var imageProcessingCommands = new BindingList<IImageProcessingCommand>();
            // The first Read moves past the wrapper start element onto its first child.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "elementName":
                                // ignore name
                                reader.ReadStartElement(elementName);
                                break;
                            case "AccessChannelImageProcessingCommand":
                                var imageProcessingCommandAccessChannel = new AccessChannelImageProcessingCommand();
                                // Each command's ReadXml consumes up to and including its own end
                                // element, as the command classes here do. The loop then continues
                                // at the next sibling.
                                imageProcessingCommandAccessChannel.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandAccessChannel);
                                break;
                            case "DilationImageProcessingCommand":
                                var imageProcessingCommandDilation = new DilationImageProcessingCommand();
                                imageProcessingCommandDilation.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandDilation);
                                break;
                            case "EdgeFinderBasedonContrast":
                                var imageProcessingCommandEdgeFinder = new EdgeFinderBasedonContrast();
                                imageProcessingCommandEdgeFinder.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandEdgeFinder);
                                break;
                            case "ErosionImageProcessingCommand":
                                var imageProcessingCommandErosion = new ErosionImageProcessingCommand();
                                imageProcessingCommandErosion.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandErosion);
                                break;
                            case "RegionOfInteresImageProcessingCommand":
                                var imageProcessingCommandRegionOfInteres = new RegionOfInteresImageProcessingCommand();
                                imageProcessingCommandRegionOfInteres.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandRegionOfInteres);
                                break;
                            case "ThresholdImageProcessingCommand":
                                var imageProcessingCommandThreshold = new ThresholdImageProcessingCommand();
                                imageProcessingCommandThreshold.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandThreshold);
                                break;
                            case "SmoothenImageProcessingCommand":
                                var imageProcessingCommandSmoothen = new SmoothenImageProcessingCommand();
                                imageProcessingCommandSmoothen.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandSmoothen);
                                break;
                            case "AnisotropicDiffusionImageProcessingCommand":
                                var imageProcessingCommandAnisotropicDiffusion = new AnisotropicDiffusionImageProcessingCommand();
                                imageProcessingCommandAnisotropicDiffusion.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandAnisotropicDiffusion);
                                break;
                            case "InvertRegionOrImageImageProcessingCommand":
                                var imageProcessingCommandInvertRegionOrImage = new InvertRegionOrImageImageProcessingCommand();
                                imageProcessingCommandInvertRegionOrImage.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandInvertRegionOrImage);
                                break;
                            case "ClosestRegionsToRowColumn":
                                var imageProcessingClosestRegionsToRowColumn = new ClosestRegionsToRowColumn();
                                imageProcessingClosestRegionsToRowColumn.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingClosestRegionsToRowColumn);
                                break;
                            case "CircularityorRectangularityImageProcessingCommand":
                                var imageProcessingCircularityorRectangularity = new CircularityorRectangularityImageProcessingCommand();
                                imageProcessingCircularityorRectangularity.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCircularityorRectangularity);
                                break;
                            case "TransformRegionImageProcessingCommand":
                                var imageProcessingTransformRegion = new TransformRegionImageProcessingCommand();
                                imageProcessingTransformRegion.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingTransformRegion);
                                break;
                            // An element with this name produces a fresh
                            // RememberNewCurrentRegionImageProcessingCommand with default
                            // settings. Its contents are not read here, so any child elements are
                            // seen by this loop.
                            case "RememberCurrentRegionImageProcessingCommand":
                                imageProcessingCommands.Add(new RememberNewCurrentRegionImageProcessingCommand());
                                break;
                            case "RememberNewCurrentRegionImageProcessingCommand":
                                var imageProcessingRememberNewCurrentRegion = new RememberNewCurrentRegionImageProcessingCommand();
                                imageProcessingRememberNewCurrentRegion.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingRememberNewCurrentRegion);
                                break;
                            case "FillUpShapeImageProcessingCommand":
                                var imageProcessingFillUpShape = new FillUpShapeImageProcessingCommand();
                                imageProcessingFillUpShape.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingFillUpShape);
                                break;
                            case "RegionSelectionSizeOrArea":
                                var imageProcessingCommandRegionSelection = new RegionSelectionSizeOrArea();
                                imageProcessingCommandRegionSelection.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandRegionSelection);
                                break;
                            case "SetColorImageProcessingCommand":
                                var imageProcessingCommandSetColor = new SetColorImageProcessingCommand();
                                imageProcessingCommandSetColor.ReadXml(reader);
                                imageProcessingCommands.Add(imageProcessingCommandSetColor);
                                break;
                            case "ResizeRegionImageProcessingCommand":
                                var resizeRegionCommand = new ResizeRegionImageProcessingCommand();
                                resizeRegionCommand.ReadXml(reader);
                                imageProcessingCommands.Add(resizeRegionCommand as IImageProcessingCommand);
                                break;
                            case "ShapeModel":
                                var shapeModelCommand = new ShapeModel();
                                shapeModelCommand.ReadXml(reader);
                                imageProcessingCommands.Add(shapeModelCommand as IImageProcessingCommand);
                                break;
                            case "MeasureSizeAreaOrAngle":
                                var measureCommand = new MeasureSizeAreaOrAngle();
                                measureCommand.ReadXml(reader);
                                imageProcessingCommands.Add(measureCommand as IImageProcessingCommand);
                                break;
                            case "MeasureDistancesOrAnglesBetweenRegions":
                                var measureDistancesOrAnglesBetweenRegions = new MeasureDistancesOrAnglesBetweenRegions();
                                measureDistancesOrAnglesBetweenRegions.ReadXml(reader);
                                imageProcessingCommands.Add(measureDistancesOrAnglesBetweenRegions as IImageProcessingCommand);
                                break;
                            // Unknown element names are passed to XmlUtils.HandleUnhandledElement
                            // together with the wrapper name and the list type.
                            default:
                                XmlUtils.HandleUnhandledElement(reader, elementName, imageProcessingCommands.GetType());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the end element that matches elementName ends the list. Any other
                        // end element reaching this loop is passed over.
                        if (reader.Name == elementName)
                        {
                            reader.ReadEndElement();
                            return imageProcessingCommands;
                        }
                        break;
                    default:
                        break;
                }
            }
            // Reached only when the reader runs out before the wrapper end element. Any commands
            // already read are discarded in favour of an empty list.
            return new BindingList<IImageProcessingCommand>();
        }



        /// <summary>
        /// Writes the wrapper element even when the list is null or empty. Each command writes its
        /// own element, and that element's name must match a case in
        /// ReadImageProcessingCommandsFromList to load again.
        /// </summary>
        public static void WriteImageProcessingCommandsFromList(XmlWriter writer, string elementName, BindingList<IImageProcessingCommand> imageProcessingCommandList)
        {

            writer.WriteStartElement(elementName);
            if (imageProcessingCommandList!=null && imageProcessingCommandList.Count>0)
            {
                foreach (var cameraOrCross in imageProcessingCommandList)
                {
                    cameraOrCross.WriteXml(writer);
                }

            }
            writer.WriteEndElement();
        }
        #endregion

        #region IXmlSerializable interface
        public XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            // Reset first, so a document without a list element yields an empty list rather than
            // keeping the previous commands.
            ImageProcessingCommandList = new BindingList<IImageProcessingCommand>();
            // There is no early return, so the reader is read until it is exhausted.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Empty list elements are skipped because they produce no EndElement node.
                        // ReadImageProcessingCommandsFromList would otherwise read past them
                        // looking for one.
                        if (reader.Name == "ImageProcessingCommandList" && (!reader.IsEmptyElement))
                        {
                            ImageProcessingCommandList = ReadImageProcessingCommandsFromList(reader, "ImageProcessingCommandList");
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "ImageProcessingProgram")
                        {
                            // Consumes the root end element. The loop then carries on until the
                            // reader ends.
                            reader.ReadEndElement();
                        }
                        break;
                    default:
                        break;
                }
            }

            Trace.WriteLine("Read program list from xml, updating remembered regions");
            // Runs only after the whole document is read, so the shared remembered regions reflect
            // the final list.
            UpdateRememberedRegionCommandsList(ImageProcessingCommandList);
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            // The root element is named after the runtime type, so a derived class writes a
            // different root name.
            writer.WriteStartElement(GetType().Name);
            if (ImageProcessingCommandList != null)
            {
                WriteImageProcessingCommandsFromList(writer, "ImageProcessingCommandList", ImageProcessingCommandList);
            }
            writer.WriteEndElement();
        }


        #endregion
    }

}
