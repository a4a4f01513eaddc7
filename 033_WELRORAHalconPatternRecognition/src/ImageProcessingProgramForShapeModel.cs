/*
 * Extends the command program with a second command list for teaching, a set of teach and find
 * parameters, a find result, and a teached model kept as raw bytes. Each parameter property raises
 * PropertyChanged only when its value actually changes, so reassigning an equal value notifies
 * nothing. WriteXml stores the parameters as culture-invariant child elements, then the find list
 * (ImageProcessingCommandList) and the teach list through the base helpers, then the model as
 * base64. ReadXml clears both lists and the model before parsing, but the scalar parameters keep
 * their prior values unless the input supplies them. Loading from a byte array first tries a plain
 * base-class parse and falls back to a full parse as this type.
 */
#region usings

using HalconDotNet;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Xml;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.UtilsManaged;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Globalization;

#endregion

namespace WELRORA.Halcon.PatternRecognition
{
    /// <summary>
    /// ImageProcessingProgram incluing shape model
    /// </summary>
    public class ImageProcessingProgramForShapeModel : ImageProcessingProgram, IImageProcessingForShapeModel
    {
        /// <summary>
        /// Enables the / disables the use of .ShapeModel.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable shape model]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableShapeModel
        {
            get { return _enableShapeModel; }
            set
            {
                // The equality guard prevents redundant notifications; the same pattern is used by
                // every parameter property below, including during ReadXml, which assigns through
                // these setters and so notifies bound views of each loaded value.
                if (_enableShapeModel != value)
                {
                    _enableShapeModel = value;
                    OnPropertyChanged("EnableShapeModel");
                }
            }
        }

        /// <summary>
        /// The teach image processing command list
        /// </summary>
        public BindingList<IImageProcessingCommand> TeachImageProcessingCommandList { get; set; }
        
        /// <summary>
        /// The angle start for teach command / find command
        /// </summary>
        public double TeachAngleStart
        {
            get { return _teachAngleStart; }
            set
            {
                if (_teachAngleStart != value)
                {
                    _teachAngleStart = value;
                    OnPropertyChanged("TeachAngleStart");
                }
            }
        }

        /// <summary>
        /// The extend of angle for teach command / find command
        /// </summary>
        public double TeachAngleExtend
        {
            get { return _teachAngleExtend; }
            set
            {
                if (_teachAngleExtend != value)
                {
                    _teachAngleExtend = value;
                    OnPropertyChanged("TeachAngleExtend");
                }
            }
        }

        /// <summary>
        /// The detection metric to use
        /// </summary>
        public ENMetric TeachMetric
        {
            get { return _teachMetric; }
            set
            {
                if (_teachMetric != value)
                {
                    _teachMetric = value;
                    OnPropertyChanged("TeachMetric");
                }
            }
        }

        /// <summary>
        /// The minmal scaling of the .ShapeModel.
        /// </summary>
        public double TeachMinScale
        {
            get { return _teachMinScale; }
            set
            {
                if (_teachMinScale != value)
                {
                    _teachMinScale = value;
                    OnPropertyChanged("TeachMinScale");
                }
            }
        }

        /// <summary>
        /// The maximal scaling of the .ShapeModel.
        /// </summary>
        public double TeachMaxScale
        {
            get { return _teachMaxScale; }
            set
            {
                if (_teachMaxScale != value)
                {
                    _teachMaxScale = value;
                    OnPropertyChanged("TeachMaxScale");
                }
            }
        }

        /// <summary>
        /// The teached shape model is stored in this byte array
        /// </summary>
        public byte[] TeachedShapeModel { get; set; }

        /// <summary>
        /// The Number of pyramid levels in which to search
        /// </summary>
        public int FindNrLevels
        {
            get { return _findNrLevels; }
            set
            {
                if (_findNrLevels != value)
                {
                    _findNrLevels = value;
                    OnPropertyChanged("FindNrLevels");
                }
            }
        }

        /// <summary>
        /// The number of model instances to search for
        /// </summary>
        public int FindNrMatches
        {
            get { return _findNrMatches; }
            set
            {
                if (_findNrMatches != value)
                {
                    _findNrMatches = value;
                    OnPropertyChanged("FindNrMatches");
                }
            }
        }

        /// <summary>
        /// The minimum score for each match
        /// </summary>
        public double FindMinScore
        {
            get { return _findMinScore; }
            set
            {
                if (_findMinScore != value)
                {
                    _findMinScore = value;
                    OnPropertyChanged("FindMinScore");
                }
            }
        }

        /// <summary>
        /// The maximum allowed overlap between instances
        /// </summary>
        public double FindMaxOverlap
        {
            get { return _findMaxOverlap; }
            set
            {
                if (_findMaxOverlap != value)
                {
                    _findMaxOverlap = value;
                    OnPropertyChanged("FindMaxOverlap");
                }
            }
        }

        /// <summary>
        /// The method to use to refine the pose up to sub-pixel accuracy
        /// </summary>
        public ENSubPixel FindSubPixel
        {
            get { return _findSubPixel; }
            set
            {
                if (_findSubPixel != value)
                {
                    _findSubPixel = value;
                    OnPropertyChanged("FindSubPixel");
                }
            }
        }

        /// <summary>
        /// The greediness of the search heuristic
        /// </summary>
        public double FindGreediniss
        {
            get { return _findGreediniss; }
            set
            {
                if (_findGreediniss != value)
                {
                    _findGreediniss = value;
                    OnPropertyChanged("FindGreediniss");
                }
            }
        }

        /// <summary>
        /// The result of the last find command
        /// </summary>
        public ENFindResult FindResult
        {
            get { return _findResult; }
            set
            {
                if (_findResult != value)
                {
                    _findResult = value;
                    OnPropertyChanged("FindResult");
                }
            }
        }


        private bool _enableShapeModel;
        private double _teachAngleStart;

        /// <summary>
        /// These initializers are what a fresh instance writes, and, because ReadXml does not reset
        /// scalar fields, they also remain in effect when a loaded document lacks the matching
        /// element.
        /// </summary>
        private double _teachAngleExtend = 360.0;

        private ENMetric _teachMetric;
        private double _teachMinScale = 1.0;
        private double _teachMaxScale = 1.0;

        /// <summary>
        /// FindNrLevels and FindNrMatches start at 0 because they have no initializer.
        /// </summary>
        private int _findNrLevels;
        private int _findNrMatches;
        private double _findMinScore = 0.5;
        private double _findMaxOverlap = 0.5;
        private ENSubPixel _findSubPixel = ENSubPixel.least_squares;
        private double _findGreediniss = 0.5;
        private ENFindResult _findResult;




        #region constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="ImageProcessingProgramForShapeModel"/> class.
        /// </summary>
        public ImageProcessingProgramForShapeModel()
        {
            // The teach list starts empty, like the find list created by the base constructor, so
            // both list elements can be written without null checks.
            TeachImageProcessingCommandList = new BindingList<IImageProcessingCommand>();
        }

        #endregion


        /// <summary>
        /// Gets the teach command list.
        /// </summary>
        /// <returns></returns>
        public BindingList<IImageProcessingCommand> GetTeachCommandList()
        {
            // The live list object is returned, not a copy, so changes made by the caller act
            // directly on this program's teach commands.
            return TeachImageProcessingCommandList;
        }


        /// <summary>
        /// Gets the find command list.
        /// </summary>
        /// <returns></returns>
        public BindingList<IImageProcessingCommand> GetFindCommandList()
        {
            // The find commands are the inherited ImageProcessingCommandList, returned as the same
            // live object.
            return ImageProcessingCommandList;
        }


        /// <summary>
        /// Saves the image processing program.
        /// </summary>
        /// <param name="pathFileName">Name of the path file.</param>
        public override void SaveImageProcessingProgram(string pathFileName)
        {
            // The cast to object only selects the string.Format overload; the written XML comes
            // from the overridden WriteXml.
            Utils.ReportProgress(string.Format("Save Image Processing Program with file name {0}.", (object)pathFileName));
            using (XmlWriter xmlWriter = XmlWriter.Create(pathFileName, Utils.MyXmlWriterSettings))
                this.WriteXml(xmlWriter);
        }

        /// <summary>
        /// Loads the image processing program.
        /// </summary>
        /// <param name="pathFileName">Name of the path file.</param>
        public override void LoadImageProcessingProgram(string pathFileName)
        {
            // A missing file returns immediately, leaving all lists, parameters and the model
            // unchanged.
            if (!File.Exists(pathFileName))
                return;
            Utils.ReportProgress(string.Format("Load Image Processing Program from file name {0}.", (object)pathFileName));
            using (XmlReader xmlReader = XmlReader.Create(pathFileName))
                this.ReadXml(xmlReader);
        }
    
        /// <summary>
        /// Saves the image processing program to byte array.
        /// </summary>
        /// <returns></returns>
        public override byte[] SaveImageProcessingProgramToByteArray()
        {
            StringBuilder output1 = new StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(output1, Utils.MyXmlWriterSettings))
                WriteXml(xmlWriter);
            string output2 = output1.ToString();
            // The complete serialized XML, including the base64 model, is written to the trace
            // output on every call.
            Trace.WriteLine(output2);

            // An empty result yields null instead of an empty array, matching the base method.
            return !string.IsNullOrEmpty(output2) ? Utils.StringToByteArray(output2) : null;
        }

        /// <summary>
        /// Load an image processing by byte array.
        /// </summary>
        /// <param name="imageProcessingByteArray">ShapeModel.</param>
        public override void LoadImageProcessingProgramFromByteArray(byte[] imageProcessingByteArray)
        {
           
            
            // A null array is a no-op here, so nothing is cleared or replaced.
            if (imageProcessingByteArray == null)
                return;

            string input = Utils.ByteArrayToString(imageProcessingByteArray);


            // A plain ImageProcessingProgram is parsed first; its reader matches
            // ImageProcessingCommandList under any root element, so this probe succeeds for both
            // plain programs and shape-model programs.
            ImageProcessingProgram check = new ImageProcessingProgram();

            try
            {
                using (StringReader stringReader = new StringReader(input))
                {
                    using (XmlReader xmlReader = XmlReader.Create((TextReader)stringReader))
                        check.ReadXml(xmlReader);
                }
                    
            }
            catch (Exception ex)
            {
                // Exceptions from the probe are handed to the handler and not rethrown; if the
                // throw happened before a list was assigned, check keeps an empty list and the
                // code falls through to the second parse below.
                Utils.HandleException(ex);
                
            }

            // Example: a shape-model document whose find list is empty gives Count == 0, so the
            // whole input is parsed again as this type, restoring parameters, both lists and the
            // model; this second parse is not wrapped in a try.
            if (check.ImageProcessingCommandList != null && check.ImageProcessingCommandList.Count == 0)
            {

                // A new StringReader is needed because the probe has already consumed the first
                // one to its end.
                using (StringReader stringReader = new StringReader(input))
                {
                    using (XmlReader xmlReader = XmlReader.Create((TextReader)stringReader))
                        this.ReadXml(xmlReader);

                    return;
                }
            

            }

            // Reached when the probe found at least one command: only the find list is replaced,
            // while the teach list, the parameters and TeachedShapeModel keep their current
            // values.
            ImageProcessingCommandList = check.ImageProcessingCommandList;
            

        }



        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized. </param>
        public override void ReadXml(XmlReader reader)
        {            
            // Both lists and the model are reset first, so each load reflects only the input for
            // them; the scalar parameters are not reset.
            ImageProcessingCommandList = new BindingList<IImageProcessingCommand>();
            TeachImageProcessingCommandList = new BindingList<IImageProcessingCommand>();
            TeachedShapeModel = null;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // - Deal with Element node types only.
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            
                            case "EnableShapeModel":

                                // bool.Parse accepts True or False in any letter case and throws
                                // FormatException for any other text, aborting the load.
                                this.EnableShapeModel = bool.Parse(reader.ReadString());
                                
                                break;

                            case "TeachAngleStart":

                                // Parsing with the invariant culture matches the invariant "R"
                                // format written by WriteXml; for example, 12.5 is written and
                                // read as "12.5" regardless of the machine's decimal separator.
                                this.TeachAngleStart = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                
                                break;

                            case "TeachAngleExtend":

                                this.TeachAngleExtend = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                
                                break;

                            case "TeachMinScale":

                                this.TeachMinScale = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                
                                break;

                            case "TeachMaxScale":

                                this.TeachMaxScale = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                
                                break;

                            case "TeachMetric":

                                // Enum.Parse is case-sensitive here and needs the member name
                                // exactly as written by ToString; unknown text throws
                                // ArgumentException.
                                this.TeachMetric = (ENMetric)Enum.Parse(typeof(ENMetric), reader.ReadString());
                                
                                break;

                            case "FindMinScore":

                                this.FindMinScore = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                
                                break;

                            case "FindMaxOverlap":

                                this.FindMaxOverlap = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                
                                break;

                            case "FindGreediniss":

                                this.FindGreediniss = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                
                                break;

                            case "FindNrLevels":

                                // An integer outside the int range throws OverflowException, and
                                // non-numeric text throws FormatException.
                                this.FindNrLevels = int.Parse(reader.ReadString(),CultureInfo.InvariantCulture);

                                break;

                            case "FindNrMatches":

                                this.FindNrMatches = int.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                
                                break;

                            case "FindSubPixel":
                                
                                this.FindSubPixel = (ENSubPixel)Enum.Parse(typeof(ENSubPixel), reader.ReadString());
                                
                                break;

                            case "FindResult":

                                this.FindResult = (ENFindResult)Enum.Parse(typeof(ENFindResult), reader.ReadString());
                                
                                break;

                            case "ImageProcessingCommandList":

                                    // A self-closing list element is skipped so that the helper
                                    // does not read past it to the end of the input; the list then
                                    // stays as the empty list assigned above.
                                    if (!reader.IsEmptyElement)
                                {

                                    this.ImageProcessingCommandList = ImageProcessingProgram.ReadImageProcessingCommandsFromList(reader, "ImageProcessingCommandList");
                                }

                                break;

                            case "TeachImageProcessingCommandList":

                                 if (!reader.IsEmptyElement)
                                {

                                    // The helper stops at the closing tag named
                                    // TeachImageProcessingCommandList, so each list is bounded by
                                    // its own end tag even though both contain command elements of
                                    // the same kinds.
                                    this.TeachImageProcessingCommandList = ImageProcessingProgram.ReadImageProcessingCommandsFromList(reader, "TeachImageProcessingCommandList");
                                }
                                break;

                            case "TeachedShapeModel":
                                
                                // The model bytes are stored as base64 text; an element absent
                                // from the XML leaves TeachedShapeModel null.
                                this.TeachedShapeModel = Convert.FromBase64String(reader.ReadString());
                                
                                break;
                        }
                        break;

                    // - Look for the end of the program node.
                    case XmlNodeType.EndElement:
                        // The name is compared literally, whereas WriteXml writes the runtime type
                        // name; the two agree for this class. There is no return here, so reading
                        // continues to the end of the input.
                        if (reader.Name == "ImageProcessingProgramForShapeModel") 
                        {
                            // - Bump past the node and we're done.
                            reader.ReadEndElement();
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
            // Child elements are matched by name on read, so their order here does not have to
            // match the order of the cases in ReadXml.
            writer.WriteStartElement(this.GetType().Name);

            // Boolean.ToString ignores the format provider and always yields "True" or "False",
            // which bool.Parse reads back.
            writer.WriteElementString("EnableShapeModel", this.EnableShapeModel.ToString(CultureInfo.InvariantCulture));

            // The "R" round-trip format writes enough digits for double.Parse to restore exactly
            // the same value.
            writer.WriteElementString("TeachAngleStart", this.TeachAngleStart.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachAngleExtend", this.TeachAngleExtend.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMinScale", this.TeachMinScale.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMaxScale", this.TeachMaxScale.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMetric", this.TeachMetric.ToString());

            // The integer counts are formatted with the current culture but parsed with the
            // invariant culture on read.
            writer.WriteElementString("FindNrLevels", this.FindNrLevels.ToString());
            writer.WriteElementString("FindNrMatches", this.FindNrMatches.ToString());

            writer.WriteElementString("FindMinScore", this.FindMinScore.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindMaxOverlap", this.FindMaxOverlap.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindSubPixel", this.FindSubPixel.ToString());
            // FindResult is stored together with the parameters, so the last find outcome is
            // restored on load.
            writer.WriteElementString("FindResult", this.FindResult.ToString());
            writer.WriteElementString("FindGreediniss", this.FindGreediniss.ToString("R", CultureInfo.InvariantCulture));

            // Both lists are always written, even when empty, which yields self-closing elements
            // that ReadXml skips.
            ImageProcessingProgram.WriteImageProcessingCommandsFromList(writer, "ImageProcessingCommandList", this.ImageProcessingCommandList);

            ImageProcessingProgram.WriteImageProcessingCommandsFromList(writer, "TeachImageProcessingCommandList", this.TeachImageProcessingCommandList);

            // The model element is omitted when none is teached, so loading such a file leaves
            // no model set.
            if (this.TeachedShapeModel != null)
            {
                writer.WriteElementString("TeachedShapeModel", Convert.ToBase64String(this.TeachedShapeModel));
            }
            writer.WriteEndElement();

        }
         

    }
}
