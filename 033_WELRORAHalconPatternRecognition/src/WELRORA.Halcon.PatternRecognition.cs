/*
 * Defines the contracts and option sets for a shape-based pattern recognition setup. One interface
 * carries the teach and find settings of a shape model, the taught model as bytes, the two command
 * lists, and a save call. The other interface describes a single processing step. A step can be
 * cloned, run against shared processing data and a draw service, shown as a UI element, and read
 * from or written to XML. The enums supply the choices these settings and steps use.
 */
namespace WELRORA.Halcon.PatternRecognition {
    using System.ComponentModel;
    using System.Windows;
    using System.Xml;
    using WELRORA.Halcon.PatternRecognition.Services;
    
    
    public interface IImageProcessingForShapeModel {
        
        bool EnableShapeModel { get; set; }
        
        double TeachAngleStart { get; set; }
        
        double TeachAngleExtend { get; set; }
        
        double TeachMinScale { get; set; }
        
        double TeachMaxScale { get; set; }
        
        ENMetric TeachMetric { get; set; }
        
        /// <summary>
        /// Holds the taught model as raw bytes. The interface says nothing about their format or
        /// when they are filled.
        /// </summary>
        byte[] TeachedShapeModel { get; set; }
        
        int FindNrLevels { get; set; }
        
        int FindNrMatches { get; set; }
        
        double FindMinScore { get; set; }
        
        double FindMaxOverlap { get; set; }
        
        ENSubPixel FindSubPixel { get; set; }
        
        ENFindResult FindResult { get; set; }
        
        double FindGreediniss { get; set; }
        
        /// <summary>
        /// Both lists are BindingList instances, so anything bound to them sees additions and
        /// removals through ListChanged.
        /// </summary>
        BindingList<IImageProcessingCommand> GetFindCommandList();
        
        BindingList<IImageProcessingCommand> GetTeachCommandList();
        
        void SaveImageProcessingProgram(string pathFileName);
    }
    
    public interface IImageProcessingCommand {
        
        /// <summary>
        /// Returns a new command through the interface type. Whether state is shared with the
        /// source depends on the implementer.
        /// </summary>
        IImageProcessingCommand Clone();
        
        /// <summary>
        /// Each command works on the ImageProcessingData it is handed and gets the draw service
        /// alongside it for any view output.
        /// </summary>
        void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service);
        
        /// <summary>
        /// Read-only here, so callers can only query which listening mode a command wants, not
        /// change it.
        /// </summary>
        ENListeningModes ListenMode { get; }
        
        UIElement GetUserControl();
        
        /// <summary>
        /// ReadXml and WriteXml have the same shape as the IXmlSerializable members, but this
        /// interface does not inherit that one.
        /// </summary>
        void ReadXml(XmlReader reader);
        
        void WriteXml(XmlWriter writer);
    }

    /// <summary>
    /// Each member pairs with a DescriptionAttribute text, such as "Best score" for BestScore, next
    /// to the enum's custom type converter.
    /// </summary>
    [
    TypeConverterAttribute(typeof(global::WELRORA.UtilsManaged.Utils.CustomEnumTypeConverter<ENFindResult>))]
    public enum ENFindResult {
        
        [DescriptionAttribute("Nearest")]
        Nearest = 0,
        
        [DescriptionAttribute("All")]
        All = 1,
        
        [DescriptionAttribute("Best score")]
        BestScore = 2,
        
        [DescriptionAttribute("Lowest score")]
        LowestScore = 3,
        
        [DescriptionAttribute("Smallest scale")]
        SmallestScale = 4,
        
        [DescriptionAttribute("Largest scale")]
        LargestScale = 5,
    }

    /// <summary>
    /// The lower-case member names are spelled like HALCON's shape-model metric values, such as
    /// use_polarity.
    /// </summary>
    [
    TypeConverterAttribute(typeof(global::WELRORA.UtilsManaged.Utils.CustomEnumTypeConverter<ENMetric>))]
    public enum ENMetric {
        
        [DescriptionAttribute("Use polarity")]
        use_polarity = 0,
        
        [DescriptionAttribute("Ignore global polarity")]
        ignore_global_polarity = 1,
        
        [DescriptionAttribute("Ignore local polarity")]
        ignore_local_polarity = 2,
        
        [DescriptionAttribute("Ignore color polarity")]
        ignore_color_polarity = 3,
    }

    public enum ENAnisotropicMode {
        
        parabolic = 0,
        
        weickert = 1,
    }
    
    public enum ENColorChannel {
        
        All = 0,
        
        Red = 1,
        
        Green = 2,
        
        Blue = 3,
    }
    
    public enum ENColors {
        
        black = 0,
        
        white = 1,
        
        red = 2,
        
        cyan = 3,
        
        magenta = 4,
        
        yellow = 5,
        
        gray = 6,
        
        orange = 7,
        
        coral = 8,
        
        pink = 9,
    }
    
    public enum ENDirection {
        
        Positive = 0,
        
        Negative = 1,
        
        Both = 2,
    }
    
    public enum ENFeatures {
        
        anisometry = 0,
        
        area = 1,
        
        compactness = 2,
        
        convexity = 3,
        
        inner_circle = 4,
        
        outer_circle = 5,
        
        phi = 6,
        
        ra = 7,
        
        rb = 8,
    }
    
    /// <summary>
    /// Complete is 0, so a default ENListeningModes value is Complete.
    /// </summary>
    public enum ENListeningModes {
        
        Complete = 0,
        
        Threshold1 = 1,
        
        Threshold2 = 2,
        
        Elips = 3,
        
        Rectangle = 4,
    }
    
    public enum ENShapeTypes {
        
        convex = 0,
        
        ellipse = 1,
        
        outer_circle = 2,
        
        inner_circle = 3,
        
        rectangle1 = 4,
        
        rectangle2 = 5,
        
        inner_rectangle1 = 6,
        
        inner_center = 7,
    }
    
    public enum ENSmoothFilters {
        
        deriche1 = 0,
        
        deriche2 = 1,
        
        gauss = 2,
        
        shen = 3,
    }
    
    public enum ENStructuringElements {
        
        Rectangle = 0,
        
        Circle = 1,
    }
    
    /// <summary>
    /// None is 4 rather than 0, so default(ENSubPixel) is interpolation, not none.
    /// </summary>
    public enum ENSubPixel {
        
        interpolation = 0,
        
        least_squares = 1,
        
        least_squares_high = 2,
        
        least_squares_very_high = 3,
        
        none = 4,
    }
    
    public enum ENThresholdMode {
        
        max_separability = 0,
        
        smooth_histo = 1,
    }
    
    public enum ENThresholdRange {

        dark = 0,

        light = 1,
    }
}

namespace WELRORA.Halcon.PatternRecognition.ViewModel {

    /// <summary>
    /// Stored as a byte with implicit values 0 to 4, so PictureMode is the default state.
    /// </summary>
    public enum ENShowStates : byte
    {
        PictureMode, ExecuteMode, AnalysisMode, GradingAnalysisMode, ViewModelMode
    }
}
