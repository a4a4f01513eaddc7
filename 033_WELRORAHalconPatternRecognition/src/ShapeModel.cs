/*
 * Holds the teach and find settings for a shape-match step in a chain of image-processing
 * commands. It exposes them to a WPF user control through change-notifying properties and saves
 * and loads them as XML. HandleImageProcessingCommand passes this instance to
 * HalconExecuteImageProcessing.FindShapeModel, and the boolean it returns decides what happens
 * next. On success, an image is restricted to processData.InputRegion, with Subtract choosing the
 * reduced or the unreduced processed image as the source. On failure, progress is reported and
 * InputRegion is cleared. WriteXml writes each setting as a child element of an element named
 * after the runtime type, and ReadXml reads them back until it reaches the closing ShapeModel
 * element.
 */
using System;
using System.Windows;
using System.Xml;
using HalconDotNet;
using WELRORA.Halcon.PatternRecognition.Services;
using System.Xml.Serialization;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
using System.Globalization;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.PatternRecognition
{
	/// <summary>
	/// Every notifying property here follows one pattern: the setter assigns and raises
	/// OnPropertyChanged only when the value differs, so assigning an equal value (as ReadXml or a
	/// binding may do) fires no notification.
	/// </summary>
	public class ShapeModel : BaseImageProcessingCommand, IImageProcessingCommand
	{
        /// <summary>
        /// Teach angle defaults to a start of 0 with an extent of 360.
        /// </summary>
        private double _teachAngleStart = 0;
        private double _teachAngleExtend = 360;
        /// <summary>
        /// Teach scale defaults to the band 0.9 to 1.1 around the taught size.
        /// </summary>
        private double _teachMinScale = 0.9;
        private double _teachMaxScale = 1.1;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value until it is set or read from
        /// XML.
        /// </summary>
        private ENMetric _teachMetric;

        /// <summary>
        /// Stays null until set; WriteXml always emits a TeachedImagePath element for it, and
        /// ReadXml restores it from that element's text.
        /// </summary>
        private string _teachedImagePath = null;

        /// <summary>
        /// Both int find settings start at 0 unless set or read from XML.
        /// </summary>
        private int _findNrLevels;
        private int _findNrMatches;
        /// <summary>
        /// Find defaults: minimum score 0.5, maximum overlap 0.5, least_squares subpixel mode and
        /// greediness 0.5.
        /// </summary>
        private double _findMinScore = 0.5;
        private double _findMaxOverlap = 0.5;
        private ENSubPixel _findSubPixel = ENSubPixel.least_squares;
        private double _findGreediniss = 0.5;

        private ENFindResult _findResult;

        /// <summary>
        /// Default true, so by default the region is applied to the already-reduced image; see
        /// HandleImageProcessingCommand.
        /// </summary>
        private bool _subtract = true;

        /// <summary>
        /// Bound through ListenMode; WriteXml, ReadXml and Clone do not carry it.
        /// </summary>
        private ENListeningModes _listenMode;

        #region Train parameters

        public double TeachAngleStart
        {
            get
            {
                return _teachAngleStart;
            }

            set
            {
                if (_teachAngleStart != value)
                {
                    _teachAngleStart = value;
                    OnPropertyChanged("TeachAngleStart");
                }
            }
        }

        public double TeachAngleExtend
        {
            get
            {
                return _teachAngleExtend;
            }
            set
            {
                if (_teachAngleExtend != value)
                {
                    _teachAngleExtend = value;
                    OnPropertyChanged("TeachAngleExtend");
                }
            }
        }

        public ENMetric TeachMetric
        {
            get
            {
                return _teachMetric;
            }
            set
            {
                if (_teachMetric != value)
                {
                    _teachMetric = value;
                    OnPropertyChanged("TeachMetric");
                }
            }
        }

        public double TeachMinScale
        {
            get
            {
                return _teachMinScale;
            }

            set
            {
                if (_teachMinScale != value)
                {
                    _teachMinScale = value;
                    OnPropertyChanged("TeachMinScale");
                }
            }
        }

        public double TeachMaxScale
        {
            get
            {
                return _teachMaxScale;
            }
            set
            {
                if (_teachMaxScale != value)
                {
                    _teachMaxScale = value;
                    OnPropertyChanged("TeachMaxScale");
                }
            }
        }

        public string TeachedImagePath
        {
            get
            {
                return _teachedImagePath;
            }
            set
            {
                if (_teachedImagePath != value)
                {
                    _teachedImagePath = value;
                    OnPropertyChanged("TeachedImagePath");
                }
            }
        }

        /// <summary>
        /// Auto property without change notification; it is stored in XML as Base64 and omitted
        /// from XML when null.
        /// </summary>
        public byte[] TeachedShapeModel
        {
            get;
            set;
        }
        
        /// <summary>
        /// Not written by WriteXml; Clone copies the array reference, so a clone and its source
        /// share the same byte array.
        /// </summary>
        public byte[] TeachImage
        {
            get;
            set;
        }

        #endregion

        #region Find parameters

        public int FindNrLevels
        {
            get
            {
                return _findNrLevels;
            }
            set
            {
                if (_findNrLevels != value)
                {
                    _findNrLevels = value;
                    OnPropertyChanged("FindNrLevels");
                }
            }
        }

        public int FindNrMatches
        {
            get
            {
                return _findNrMatches;
            }
            set
            {
                if (_findNrMatches != value)
                {
                    _findNrMatches = value;
                    OnPropertyChanged("FindNrMatches");
                }
            }
        }

        public double FindMinScore
        {
            get
            {
                return _findMinScore;
            }
            set
            {
                if (_findMinScore != value)
                {
                    _findMinScore = value;
                    OnPropertyChanged("FindMinScore");
                }
            }
        }

        public double FindMaxOverlap
        {
            get
            {
                return _findMaxOverlap;
            }
            set
            {
                if (_findMaxOverlap != value)
                {
                    _findMaxOverlap = value;
                    OnPropertyChanged("FindMaxOverlap");
                }
            }
        }

        public ENSubPixel FindSubPixel
        {
            get
            {
                return _findSubPixel;
            }
            set
            {
                if (_findSubPixel != value)
                {
                    _findSubPixel = value;
                    OnPropertyChanged("FindSubPixel");
                }
            }
        }

        public double FindGreediniss
        {
            get
            {
                return _findGreediniss;
            }
            set
            {
                if (_findGreediniss != value)
                {
                    _findGreediniss = value;
                    OnPropertyChanged("FindGreediniss");
                }
            }
        }

        public ENFindResult FindResult 
        {
            get
            {
                return _findResult;
            }
            set
            {
                if (_findResult != value)
                {
                    _findResult = value;
                    OnPropertyChanged("FindResult");
                }
            }
        }

        /// <summary>
        /// Subtract, else union
        /// </summary>
        public bool Subtract 
        {
            get
            {
                return _subtract;
            }
            set
            {
                if (_subtract != value)
                {
                    _subtract = value;
                    OnPropertyChanged("Subtract");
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

        /// <summary>
        /// Returns a fresh array of every declared ENSubPixel value on each get; XmlIgnore keeps
        /// this computed list out of XmlSerializer output.
        /// </summary>
        [XmlIgnore]
        public Array SubPixelChoices
        {
            get
            {
                return Enum.GetValues(typeof(ENSubPixel));
            }
        }

        /// <summary>
        /// Same as SubPixelChoices, but for ENFindResult.
        /// </summary>
        [XmlIgnore]
        public Array FindResultChoices
        {
            get
            {
                return Enum.GetValues(typeof(ENFindResult));
            }
        }

        #region IImageProcessingCommand implementation

        /// <summary>
        /// Creates a new control on each call with this instance as DataContext, so bindings in the
        /// control read and write these properties directly.
        /// </summary>
        public UIElement GetUserControl()
        {
            return new UserControlShapeModel() { DataContext = this };
        }

        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            // FindShapeModel receives the data, these settings and the draw service; its boolean
            // result alone selects the success or failure branch.
            if (HalconExecuteImageProcessing.FindShapeModel(processData, this, service))
            {
                #region Apply image processing

                // Starts null; exactly one of the ReduceDomain calls below assigns it through its
                // out parameter.
                HObject reducedImage = null;

                // Subtract when set to true (default)
                if (Subtract)
                {
                    // Applies InputRegion to ReducedProcessedImage, so the result builds on
                    // whatever domain earlier commands already gave that image.
                    HOperatorSet.ReduceDomain(processData.ReducedProcessedImage, processData.InputRegion, out reducedImage);
                }
                else
                {
                    // Union mode takes UnreducedProcessedImage as the source instead, so the
                    // restriction comes from InputRegion rather than from the reduced image's
                    // current domain.
                    HOperatorSet.ReduceDomain(processData.UnreducedProcessedImage, processData.InputRegion, out reducedImage);
                }

                // Only ReducedProcessedImage is replaced; this method does not reassign
                // InputRegion on success.
                processData.ReducedProcessedImage = reducedImage;

                #endregion
            }
            else
            {
                // Reported through Utils.ReportProgress rather than thrown, so processing of the
                // chain continues.
                Utils.ReportProgress("Shape model not found with the current settings.");
                // Clears the region on failure, so this step leaves no region behind for the next
                // command.
                processData.InputRegion = null;
            }
        }

        /// <summary>
        /// Copies the teach and find settings and Subtract into a new instance; TeachedImagePath
        /// and ListenMode are not among the copied values.
        /// </summary>
        public IImageProcessingCommand Clone()
        {
            return new ShapeModel() 
            { 
                TeachAngleStart = TeachAngleStart, 
                TeachAngleExtend = TeachAngleExtend,
                TeachedShapeModel = TeachedShapeModel,
                TeachImage = TeachImage,
                TeachMaxScale = TeachMaxScale,
                TeachMetric = TeachMetric,
                TeachMinScale = TeachMinScale,
                FindGreediniss = FindGreediniss,
                FindMaxOverlap = FindMaxOverlap,
                FindMinScore = FindMinScore,
                FindNrLevels = FindNrLevels,
                FindNrMatches = FindNrMatches,
                FindResult = FindResult,
                FindSubPixel = FindSubPixel,
                Subtract = Subtract
            };
        }

        /// <summary>
        /// Reads the XML definition of this instance
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Walks nodes until the closing ShapeModel element. Elements with unlisted names are
            // skipped, and a malformed number, Base64 string or unknown enum name throws from its
            // Parse call.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "TeachAngleStart":
                                // Parses with the invariant culture to match the "R" invariant
                                // format that WriteXml uses, so a value such as 0.9 reads back
                                // identically regardless of the machine locale.
                                TeachAngleStart = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "TeachAngleExtend":
                                TeachAngleExtend = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "TeachMinScale":
                                TeachMinScale = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "TeachMaxScale":
                                TeachMaxScale = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "TeachMetric":
                                // Enum.Parse without ignoreCase needs the exact member name that
                                // WriteXml produced with ToString.
                                TeachMetric = (ENMetric)Enum.Parse(typeof(ENMetric), reader.ReadString());
                                break;
                            case "FindMinScore":
                                FindMinScore = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "FindMaxOverlap":
                                FindMaxOverlap = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "FindGreediniss":
                                FindGreediniss = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "FindNrLevels":
                                // WriteXml formats the ints without a culture argument, while they
                                // are parsed here with the invariant culture.
                                FindNrLevels = Int32.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "FindNrMatches":
                                FindNrMatches = Int32.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "FindSubPixel":
                                FindSubPixel = (ENSubPixel)Enum.Parse(typeof(ENSubPixel), reader.ReadString());
                                break;
                            case "FindResult":
                                FindResult = (ENFindResult)Enum.Parse(typeof(ENFindResult), reader.ReadString());
                                break;
                            case "Subtract":
                                // Boolean.Parse accepts the "True"/"False" text written by
                                // WriteXml, ignoring case.
                                Subtract = Boolean.Parse(reader.ReadString());
                                break;
                            case "TeachedShapeModel":
                                // Decodes the Base64 text written by WriteXml back into the
                                // serialized model bytes.
                                TeachedShapeModel = Convert.FromBase64String(reader.ReadString());
                                break;
                            case "TeachedImagePath":
                                TeachedImagePath = reader.ReadString();
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        // Stops only at the end element whose name matches the type name WriteXml
                        // uses for this class. ReadEndElement consumes it so the caller's reader
                        // is positioned after this command.
                        if (reader.Name == "ShapeModel")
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
            // The wrapping element takes the runtime type name, which is the name ReadXml looks
            // for to end its loop.
            writer.WriteStartElement(this.GetType().Name);

            // The "R" round-trip format with the invariant culture writes enough digits for
            // Double.Parse in ReadXml to restore the exact same double.
            writer.WriteElementString("TeachAngleStart", TeachAngleStart.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachAngleExtend", TeachAngleExtend.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMinScale", TeachMinScale.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMaxScale", TeachMaxScale.ToString("R", CultureInfo.InvariantCulture));
            // Enum values are written by member name, which ReadXml parses back with Enum.Parse.
            writer.WriteElementString("TeachMetric", TeachMetric.ToString());
            writer.WriteElementString("FindNrLevels", FindNrLevels.ToString());
            writer.WriteElementString("FindNrMatches", FindNrMatches.ToString());
            writer.WriteElementString("FindMinScore", FindMinScore.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindMaxOverlap", FindMaxOverlap.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindSubPixel", FindSubPixel.ToString());
            writer.WriteElementString("FindResult", FindResult.ToString());
            writer.WriteElementString("FindGreediniss", FindGreediniss.ToString("R", CultureInfo.InvariantCulture));
            // Written as "True" or "False".
            writer.WriteElementString("Subtract", Subtract.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachedImagePath", TeachedImagePath);
            // The element is omitted when no model bytes exist, so ReadXml then leaves
            // TeachedShapeModel at its current value.
            if (TeachedShapeModel != null)
            {
                writer.WriteElementString("TeachedShapeModel", Convert.ToBase64String(TeachedShapeModel));
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
