/*
 * Holds the teach and find parameters of a shape-model step as properties that raise change
 * notifications. The static TeachProperties and FindProperties lists name, by property, which
 * changes call for a new teach or a new search. Every property with a backing field goes through
 * Set, so each notification carries exactly the string that those lists hold. The teach results
 * are three byte arrays that raise no notification, and CopyTeachParametersFrom carries the teach
 * group, with those arrays, from one instance to another.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// Step that finds a teached shape model in the image. It holds the teach parameters (the teached
    /// model, region and image as bytes) and the find parameters; the shape model service teaches,
    /// finds, saves and clones it. A linked model is shared by Name through ShapeModelDictionarySingleton.
    /// </summary>
    public class ShapeModel : BaseImageProcessingCommand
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
        /// Fields without an initializer start at 0, false, null or the enum value 0. The
        /// initialized ones give a teach scale of 0.9..1.1, angle extents of 360, a find min score,
        /// greediness and max overlap of 0.5, and Subtract on.
        /// </summary>
        private string _name;
        private bool _shapeModelLinked;
        private bool _findMode;
        private bool _enableTeachFromImage;
        private double _teachAngleStart;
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
        /// Compares with EqualityComparer&lt;T&gt;.Default, so an equal value raises nothing.
        /// CallerMemberName fills in the calling property's name, for example "TeachMinScale",
        /// which is the same string that nameof puts into TeachProperties.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>The name under which a linked model is kept in the shape model dictionary.</summary>
        public string Name { get => _name; set => Set(ref _name, value); }
        /// <summary>
        /// Name, ShapeModelLinked and EnableTeachFromImage appear in neither static list.
        /// </summary>
        public bool ShapeModelLinked { get => _shapeModelLinked; set => Set(ref _shapeModelLinked, value); }

        /// <summary>True while the settings dialog edits the find parameters (not stored).</summary>
        [XmlIgnore]
        public bool FindMode { get => _findMode; set => Set(ref _findMode, value); }
        public bool EnableTeachFromImage { get => _enableTeachFromImage; set => Set(ref _enableTeachFromImage, value); }

        #region Teach parameters (angles in degrees)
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
        /// The property shares its name with its enum type, and both the notification and the
        /// TeachProperties entry are "ENAutoContrasts".
        /// </summary>
        public ENAutoContrasts ENAutoContrasts { get => _autoContrast; set => Set(ref _autoContrast, value); }
        public int TeachedMinContrast { get => _teachedMinContrast; set => Set(ref _teachedMinContrast, value); }
        public int TeachMaxNumberOfLevels { get => _teachMaxNumberOfLevels; set => Set(ref _teachMaxNumberOfLevels, value); }
        /// <summary>
        /// Goes through Set, but is not in TeachProperties.
        /// </summary>
        public string TeachedImagePath { get => _teachedImagePath; set => Set(ref _teachedImagePath, value); }
        /// <summary>
        /// These three arrays are plain auto-properties: assigning them raises no PropertyChanged
        /// and they are in neither list. A null TeachedShapeModel reads as "teached=False" in
        /// ToString.
        /// </summary>
        public byte[] TeachedShapeModel { get; set; }
        public byte[] TeachedRegion { get; set; }
        public byte[] TeachImage { get; set; }
        #endregion

        #region Find parameters (angles in degrees)
        public double FindAngleStart { get => _findAngleStart; set => Set(ref _findAngleStart, value); }
        public double FindAngleExtend { get => _findAngleExtend; set => Set(ref _findAngleExtend, value); }
        public int FindNrLevels { get => _findNrLevels; set => Set(ref _findNrLevels, value); }
        public int FindNrMatches { get => _findNrMatches; set => Set(ref _findNrMatches, value); }
        /// <summary>
        /// FindMinScore defaults to 0.5, while MinScore defaults to 0.
        /// </summary>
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

        public override string ToString()
        {
            // The end angle is computed as start plus extent, so start -10 and extent 20 print
            // "-10..10". The teached flag is True only when TeachedShapeModel is not null.
            return string.Format(CultureInfo.InvariantCulture, "ShapeModel {0}, teached={1}, find angle {2}..{3}, matches={4}, result={5}",
                Name, TeachedShapeModel != null, FindAngleStart, FindAngleStart + FindAngleExtend, FindNrMatches, FindResult);
        }

        /// <summary>Copies what teaching produced and what it depends on.</summary>
        public void CopyTeachParametersFrom(ShapeModel source)
        {
            // Every assignment goes through the setters, so only differing values raise
            // PropertyChanged, and a null source throws NullReferenceException here before
            // anything is copied. Name, the link state, FindMode and all find parameters are not
            // copied.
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
            // Arrays are reference types, so afterwards both instances hold the same three array
            // objects, and an in-place edit through one shows in the other.
            TeachedShapeModel = source.TeachedShapeModel;
            TeachedRegion = source.TeachedRegion;
            TeachImage = source.TeachImage;
        }
    }
}
