/*
 * Keeps the settings of a shape-model search step as notifying properties, split into a teach
 * group and a find group, and turns them into XML and back. The actual teaching and searching go
 * to the executor returned by HalconVersionIndependent.GetHalconExecuteImageProcessing. Every
 * notifying setter goes through Set, which raises PropertyChanged only on a real change; the three
 * byte arrays are plain properties. CopyTeachParametersFrom is the single copy of the teach group.
 * Clone uses it before copying the find group, and ChangeTeachedShapemodel uses it after
 * TeachShapeModelHelper has rebuilt a ShapeModel from dictionary bytes through ReadXml. WriteXml
 * and ReadXml use the same element names and invariant culture, so a written model reads back into
 * a fresh ShapeModel with the same stored values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.Halcon.VersionIndependent.Helpers;
using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// Step that finds a teached shape model in the image. It holds the teach parameters (and the
    /// teached model as bytes) and the find parameters; teaching and finding run in the Halcon
    /// executor. A linked model is shared by Name through <see cref="ShapeModelDictionarySingleton"/>.
    /// </summary>
    public class ShapeModel : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>Changing one of these needs the model to be teached again.</summary>
        public static readonly List<string> TeachProperties = new List<string>
        {
            nameof(TeachAngleStart), nameof(TeachAngleExtend), nameof(TeachMinScale), nameof(TeachMaxScale), nameof(TeachMetric),
            nameof(ContrastLevel), nameof(ContrastLow), nameof(ContrastHigh), nameof(ContrastMinSize), nameof(ContrastAuto),
            nameof(ENAutoContrasts), nameof(TeachedMinContrast), nameof(TeachMaxNumberOfLevels)
        };

        /// <summary>Changing one of these needs the model to be searched again.</summary>
        public static readonly List<string> FindProperties = new List<string>
        {
            nameof(FindAngleStart), nameof(FindAngleExtend), nameof(FindNrLevels), nameof(FindNrMatches), nameof(FindMinScore), nameof(MinScore),
            nameof(FindMaxOverlap), nameof(FindSubPixel), nameof(FindGreediniss), nameof(FindResult), nameof(FindMaxDeformation), nameof(Subtract)
        };

        /// <summary>
        /// These are the backing fields of the notifying properties. Their initializers give a
        /// fresh model its defaults, and ReadXml overwrites only the fields whose element is
        /// present.
        /// </summary>
        private string _name;
        private bool _shapeModelLinked;
        private bool _findMode;
        private bool _enableTeachFromImage;
        private double _teachAngleStart;
        /// <summary>
        /// The default teach range is 360 degrees from 0; VerifyAnglesHelper.VerifyAngle returns an
        /// empty string for any find range while the teach extend is 360 or more.
        /// </summary>
        private double _teachAngleExtend = 360;
        private double _teachMinScale = 0.9;
        private double _teachMaxScale = 1.1;
        private ENMetric _teachMetric;
        private string _teachedImagePath;
        private double _contrastLevel;
        private int _contrastLow;
        private int _contrastHigh;
        private int _contrastMinSize;
        private bool _contrastAuto;
        private ENAutoContrasts _autoContrast;
        private int _teachedMinContrast;
        private int _teachMaxNumberOfLevels;
        private double _findAngleStart;
        /// <summary>
        /// The default find range is 0 to 360 degrees, which ToString prints as 0..360.
        /// </summary>
        private double _findAngleExtend = 360;
        private int _findNrLevels;
        private int _findNrMatches;
        private double _findMinScore = 0.5;
        private double _minScore;
        private double _findMaxOverlap = 0.5;
        private ENSubPixel _findSubPixel = ENSubPixel.least_squares;
        private double _findGreediniss = 0.5;
        private ENFindResult _findResult;
        private int _findMaxDeformation;
        private bool _subtract = true;

        /// <summary>
        /// Writes the field and raises PropertyChanged with the calling property's name, but only
        /// when EqualityComparer&lt;T&gt;.Default finds the new value different. Assigning an equal
        /// value, for example when copying an unchanged value in CopyTeachParametersFrom, raises
        /// nothing. For double the comparer uses double.Equals, under which NaN equals NaN.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                // The field is written before the notification, so a handler that reads the
                // property already sees the new value.
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>The name under which a linked model is kept in the shape model dictionary.</summary>
        public string Name { get => _name; set => Set(ref _name, value); }
        /// <summary>
        /// This value is stored, cloned and read back like the others, but it is in neither
        /// TeachProperties nor FindProperties, so a check against those lists treats a change to it
        /// as neither a teach change nor a find change.
        /// </summary>
        public bool ShapeModelLinked { get => _shapeModelLinked; set => Set(ref _shapeModelLinked, value); }

        /// <summary>True while the settings dialog edits the find parameters (not stored).</summary>
        [XmlIgnore]
        public bool FindMode { get => _findMode; set => Set(ref _findMode, value); }
        public bool EnableTeachFromImage { get => _enableTeachFromImage; set => Set(ref _enableTeachFromImage, value); }

        #region Teach parameters (angles in degrees)
        /// <summary>
        /// Together with TeachAngleExtend this spans the range VerifyAngle checks the find range
        /// against. Example: teach 0 and 90 with find 10 and 90 gives a find end of 100, which lies
        /// past 90, so a message is returned.
        /// </summary>
        public double TeachAngleStart { get => _teachAngleStart; set => Set(ref _teachAngleStart, value); }
        public double TeachAngleExtend { get => _teachAngleExtend; set => Set(ref _teachAngleExtend, value); }
        public double TeachMinScale { get => _teachMinScale; set => Set(ref _teachMinScale, value); }
        public double TeachMaxScale { get => _teachMaxScale; set => Set(ref _teachMaxScale, value); }
        public ENMetric TeachMetric { get => _teachMetric; set => Set(ref _teachMetric, value); }
        public double ContrastLevel { get => _contrastLevel; set => Set(ref _contrastLevel, value); }
        public int ContrastLow { get => _contrastLow; set => Set(ref _contrastLow, value); }
        public int ContrastHigh { get => _contrastHigh; set => Set(ref _contrastHigh, value); }
        public int ContrastMinSize { get => _contrastMinSize; set => Set(ref _contrastMinSize, value); }
        public bool ContrastAuto { get => _contrastAuto; set => Set(ref _contrastAuto, value); }
        /// <summary>
        /// The property has the same name as its enum type. TeachProperties lists it as
        /// ENAutoContrasts, while WriteXml and ReadXml use the element name AutoContrast.
        /// </summary>
        public ENAutoContrasts ENAutoContrasts { get => _autoContrast; set => Set(ref _autoContrast, value); }
        public int TeachedMinContrast { get => _teachedMinContrast; set => Set(ref _teachedMinContrast, value); }
        public int TeachMaxNumberOfLevels { get => _teachMaxNumberOfLevels; set => Set(ref _teachMaxNumberOfLevels, value); }
        /// <summary>
        /// CopyTeachParametersFrom copies this with the teach group, but it is absent from
        /// TeachProperties, so changing it alone does not match that list.
        /// </summary>
        public string TeachedImagePath { get => _teachedImagePath; set => Set(ref _teachedImagePath, value); }
        /// <summary>
        /// The three byte arrays are auto-properties outside Set, so assigning them raises no
        /// PropertyChanged. WriteXml writes them as Base64, and only when they are not null.
        /// </summary>
        public byte[] TeachedShapeModel { get; set; }
        public byte[] TeachedRegion { get; set; }
        public byte[] TeachImage { get; set; }
        #endregion

        #region Find parameters (angles in degrees)
        /// <summary>
        /// The find range runs from FindAngleStart to start plus FindAngleExtend, which is the pair
        /// that ToString prints.
        /// </summary>
        public double FindAngleStart { get => _findAngleStart; set => Set(ref _findAngleStart, value); }
        public double FindAngleExtend { get => _findAngleExtend; set => Set(ref _findAngleExtend, value); }
        public int FindNrLevels { get => _findNrLevels; set => Set(ref _findNrLevels, value); }
        public int FindNrMatches { get => _findNrMatches; set => Set(ref _findNrMatches, value); }
        public double FindMinScore { get => _findMinScore; set => Set(ref _findMinScore, value); }
        /// <summary>Score a found match must reach to be kept (after the search's own FindMinScore).</summary>
        public double MinScore { get => _minScore; set => Set(ref _minScore, value); }
        public double FindMaxOverlap { get => _findMaxOverlap; set => Set(ref _findMaxOverlap, value); }
        public ENSubPixel FindSubPixel { get => _findSubPixel; set => Set(ref _findSubPixel, value); }
        public double FindGreediniss { get => _findGreediniss; set => Set(ref _findGreediniss, value); }
        public ENFindResult FindResult { get => _findResult; set => Set(ref _findResult, value); }
        public int FindMaxDeformation { get => _findMaxDeformation; set => Set(ref _findMaxDeformation, value); }
        /// <summary>Reduce the processed image to the found region (true) or the unreduced one.</summary>
        public bool Subtract { get => _subtract; set => Set(ref _subtract, value); }
        #endregion

        /// <summary>Takes the teach parameters and teached model stored under Name in the shape model dictionary.</summary>
        public void ChangeTeachedShapemodel()
        {
            // ApplyTeachParameters leaves this model unchanged when the bytes are null. Otherwise
            // it reads them into a fresh ShapeModel and copies only that model's teach group, so
            // Name, ShapeModelLinked and all find parameters of this step stay as they are.
            TeachShapeModelHelper.ApplyTeachParameters(this, ShapeModelDictionarySingleton.Instance.SelectedShapemodel(Name));
        }

        public UIElement GetUserControl()
        {
            return new UserControlShapeModel() { DataContext = this };
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            // ToString supplies the name, teached state, find range, match count and result mode
            // for the progress text.
            Utils.ReportProgress(string.Format("Execute shape model: {0}", this.ToString()));
            // The executor is fetched at each run rather than stored in the step.
            HalconVersionIndependent.GetHalconExecuteImageProcessing().ShapemodelExecute(this, idprocessData, drawservice);
        }

        public override string ToString()
        {
            // Invariant culture keeps the decimal point whatever the locale. Teached is True once
            // TeachedShapeModel holds an array, and the angle pair is start and start plus extend;
            // for example, 30 and 60 print as 30..90.
            return string.Format(CultureInfo.InvariantCulture, "ShapeModel {0}, teached={1}, find angle {2}..{3}, matches={4}, result={5}",
                Name, TeachedShapeModel != null, FindAngleStart, FindAngleStart + FindAngleExtend, FindNrMatches, FindResult);
        }

        /// <summary>The byte arrays are shared with the original, not copied.</summary>
        public IImageProcessingCommand Clone()
        {
            // The copy starts from the field defaults, so FindMode, which is not copied, is false
            // in the copy. Each setter below raises PropertyChanged on the copy for every value
            // that differs from its default.
            var copy = new ShapeModel();
            // The teach group is copied first through the shared routine, then the identity and
            // find group below. A property added to the class must be added to one of these two
            // places to be cloned.
            copy.CopyTeachParametersFrom(this);
            copy.Name = Name;
            copy.ShapeModelLinked = ShapeModelLinked;
            copy.EnableTeachFromImage = EnableTeachFromImage;
            copy.FindAngleStart = FindAngleStart;
            copy.FindAngleExtend = FindAngleExtend;
            copy.FindNrLevels = FindNrLevels;
            copy.FindNrMatches = FindNrMatches;
            copy.FindMinScore = FindMinScore;
            copy.MinScore = MinScore;
            copy.FindMaxOverlap = FindMaxOverlap;
            copy.FindSubPixel = FindSubPixel;
            copy.FindGreediniss = FindGreediniss;
            copy.FindResult = FindResult;
            copy.FindMaxDeformation = FindMaxDeformation;
            copy.Subtract = Subtract;
            return copy;
        }

        /// <summary>Copies what teaching produced and what it depends on.</summary>
        internal void CopyTeachParametersFrom(ShapeModel source)
        {
            // Each assignment goes through its setter, so only values that differ from this
            // model's own raise PropertyChanged.
            TeachAngleStart = source.TeachAngleStart;
            TeachAngleExtend = source.TeachAngleExtend;
            TeachMinScale = source.TeachMinScale;
            TeachMaxScale = source.TeachMaxScale;
            TeachMetric = source.TeachMetric;
            ContrastLevel = source.ContrastLevel;
            ContrastLow = source.ContrastLow;
            ContrastHigh = source.ContrastHigh;
            ContrastMinSize = source.ContrastMinSize;
            ContrastAuto = source.ContrastAuto;
            ENAutoContrasts = source.ENAutoContrasts;
            TeachedMinContrast = source.TeachedMinContrast;
            TeachMaxNumberOfLevels = source.TeachMaxNumberOfLevels;
            TeachedImagePath = source.TeachedImagePath;
            // The references are taken over as they are. From ChangeTeachedShapemodel these are
            // arrays freshly decoded from the dictionary bytes; from Clone they are the original's
            // arrays.
            TeachedShapeModel = source.TeachedShapeModel;
            TeachedRegion = source.TeachedRegion;
            TeachImage = source.TeachImage;
        }

        #region XML serialization

        /// <summary>Reads child elements up to its own end tag; unknown ones are skipped, missing ones keep their value.</summary>
        public override void ReadXml(XmlReader reader)
        {
            // The first Read moves past the node the reader stands on, which is the ShapeModel
            // start element after MoveToContent in ApplyTeachParameters. The loop also ends if the
            // input runs out before the closing tag.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Elements with unlisted names are passed over. Malformed text throws:
                        // bool.Parse and the number parsers raise FormatException, Enum.Parse
                        // raises ArgumentException for an unknown member name, and
                        // Convert.FromBase64String raises FormatException.
                        switch (reader.Name)
                        {
                            case "Name": Name = reader.ReadString(); break;
                            case "ShapeModelLinked": ShapeModelLinked = bool.Parse(reader.ReadString()); break;
                            case "EnableTeachFromImage": EnableTeachFromImage = bool.Parse(reader.ReadString()); break;
                            case "TeachAngleStart": TeachAngleStart = ReadDouble(reader); break;
                            case "TeachAngleExtend": TeachAngleExtend = ReadDouble(reader); break;
                            case "TeachMinScale": TeachMinScale = ReadDouble(reader); break;
                            case "TeachMaxScale": TeachMaxScale = ReadDouble(reader); break;
                            case "TeachMetric": TeachMetric = (ENMetric)Enum.Parse(typeof(ENMetric), reader.ReadString()); break;
                            case "ContrastLevel": ContrastLevel = ReadDouble(reader); break;
                            case "ContrastLow": ContrastLow = ReadInt(reader); break;
                            case "ContrastHigh": ContrastHigh = ReadInt(reader); break;
                            case "ContrastMinSize": ContrastMinSize = ReadInt(reader); break;
                            case "ContrastAuto": ContrastAuto = bool.Parse(reader.ReadString()); break;
                            // The element is named AutoContrast, not after the property; WriteXml
                            // uses the same name.
                            case "AutoContrast": ENAutoContrasts = (ENAutoContrasts)Enum.Parse(typeof(ENAutoContrasts), reader.ReadString()); break;
                            case "TeachedMinContrast": TeachedMinContrast = ReadInt(reader); break;
                            case "TeachMaxNumberOfLevels": TeachMaxNumberOfLevels = ReadInt(reader); break;
                            case "TeachedImagePath": TeachedImagePath = reader.ReadString(); break;
                            // The Base64 text that WriteXml produced decodes back to the same
                            // bytes.
                            case "TeachedShapeModel": TeachedShapeModel = Convert.FromBase64String(reader.ReadString()); break;
                            case "TeachedRegion": TeachedRegion = Convert.FromBase64String(reader.ReadString()); break;
                            case "TeachImage": TeachImage = Convert.FromBase64String(reader.ReadString()); break;
                            case "FindAngleStart": FindAngleStart = ReadDouble(reader); break;
                            case "FindAngleExtend": FindAngleExtend = ReadDouble(reader); break;
                            case "FindNrLevels": FindNrLevels = ReadInt(reader); break;
                            case "FindNrMatches": FindNrMatches = ReadInt(reader); break;
                            case "FindMinScore": FindMinScore = ReadDouble(reader); break;
                            case "MinScore": MinScore = ReadDouble(reader); break;
                            case "FindMaxOverlap": FindMaxOverlap = ReadDouble(reader); break;
                            case "FindSubPixel": FindSubPixel = (ENSubPixel)Enum.Parse(typeof(ENSubPixel), reader.ReadString()); break;
                            case "FindGreediniss": FindGreediniss = ReadDouble(reader); break;
                            case "FindResult": FindResult = (ENFindResult)Enum.Parse(typeof(ENFindResult), reader.ReadString()); break;
                            case "FindMaxDeformation": FindMaxDeformation = ReadInt(reader); break;
                            case "Subtract": Subtract = bool.Parse(reader.ReadString()); break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only an end tag named ShapeModel ends the read; end tags of child
                        // elements fall through to the next Read.
                        if (reader.Name == "ShapeModel")
                        {
                            // Consumes the closing tag, so the caller's reader stands on whatever
                            // follows this command.
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Invariant culture matches WriteXml, so a value written on one machine parses the same
        /// way on a machine with another locale.
        /// </summary>
        private static double ReadDouble(XmlReader reader) => double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
        private static int ReadInt(XmlReader reader) => int.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

        public override void WriteXml(XmlWriter writer)
        {
            // The element name comes from the runtime type, which for this class is ShapeModel,
            // the name ReadXml waits for.
            writer.WriteStartElement(this.GetType().Name);
            // Name, TeachedImagePath and the three arrays are skipped when null, so reading back
            // into a fresh ShapeModel leaves them null; every other value is always written.
            if (Name != null) writer.WriteElementString("Name", Name);
            writer.WriteElementString("ShapeModelLinked", ShapeModelLinked.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("EnableTeachFromImage", EnableTeachFromImage.ToString(CultureInfo.InvariantCulture));
            // The R format writes a double as text that parses back to the identical value, so a
            // value such as 0.9 survives a write and read unchanged.
            writer.WriteElementString("TeachAngleStart", TeachAngleStart.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachAngleExtend", TeachAngleExtend.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMinScale", TeachMinScale.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMaxScale", TeachMaxScale.ToString("R", CultureInfo.InvariantCulture));
            // Enums are written by member name, which Enum.Parse in ReadXml turns back into the
            // same member.
            writer.WriteElementString("TeachMetric", TeachMetric.ToString());
            writer.WriteElementString("ContrastLevel", ContrastLevel.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("ContrastLow", ContrastLow.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ContrastHigh", ContrastHigh.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ContrastMinSize", ContrastMinSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("ContrastAuto", ContrastAuto.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("AutoContrast", ENAutoContrasts.ToString());
            writer.WriteElementString("TeachedMinContrast", TeachedMinContrast.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("TeachMaxNumberOfLevels", TeachMaxNumberOfLevels.ToString(CultureInfo.InvariantCulture));
            if (TeachedImagePath != null) writer.WriteElementString("TeachedImagePath", TeachedImagePath);
            if (TeachedShapeModel != null) writer.WriteElementString("TeachedShapeModel", Convert.ToBase64String(TeachedShapeModel));
            if (TeachedRegion != null) writer.WriteElementString("TeachedRegion", Convert.ToBase64String(TeachedRegion));
            if (TeachImage != null) writer.WriteElementString("TeachImage", Convert.ToBase64String(TeachImage));
            writer.WriteElementString("FindAngleStart", FindAngleStart.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindAngleExtend", FindAngleExtend.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindNrLevels", FindNrLevels.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FindNrMatches", FindNrMatches.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FindMinScore", FindMinScore.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("MinScore", MinScore.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindMaxOverlap", FindMaxOverlap.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindSubPixel", FindSubPixel.ToString());
            writer.WriteElementString("FindGreediniss", FindGreediniss.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FindResult", FindResult.ToString());
            writer.WriteElementString("FindMaxDeformation", FindMaxDeformation.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Subtract", Subtract.ToString(CultureInfo.InvariantCulture));
            // Closes the element opened with the type name; FindMode has no element, so it is
            // never stored.
            writer.WriteEndElement();
        }

        #endregion
    }
}
