using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
    // The settings enums of the image-processing commands. Member names are Halcon parameter
    // strings where a command hands ToString() to an operator, and are stored by name in the
    // program XML, so they must not be renamed.

    public enum ENAnisotropicMode { parabolic, weickert }

    public enum ENColorChannel { All, Red, Green, Blue }

    public enum ENColors { black, white, red, blue, green, cyan, magenta, yellow, gray, orange, coral, pink }

    public enum ENFeatures { anisometry, area, compactness, convexity, inner_circle, outer_circle, phi, ra, rb }

    public enum ENListeningModes { Complete, Threshold1, Threshold2, Elips, Rectangle }

    public enum ENShapeTypes { convex, ellipse, outer_circle, inner_circle, rectangle1, rectangle2, inner_rectangle1, inner_center, inner_rectangle2 }

    /// <summary>
    /// What the view area shows. The editor modes come first; the display states of the Halcon
    /// view area follow, and the view area compares them by order (above Default adds overlays).
    /// </summary>
    public enum ENShowStates : byte
    {
        PictureMode, ExecuteMode, AnalysisMode,
        Off, Default, UnreducedProcessedImage, Single, History, All
    }

    public enum ENSmoothFilters { deriche1, deriche2, gauss, shen }

    public enum ENStructuringElements { Rectangle, Circle }

    public enum ENSubPixel { interpolation, least_squares, least_squares_high, least_squares_very_high, none }

    public enum ENThresholdMode { max_separability, smooth_histo }

    public enum ENThresholdRange { dark, light }

    /// <summary>Which match a shape-model search keeps when it finds several.</summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ENFindResult>))]
    public enum ENFindResult
    {
        [Description("Nearest")] Nearest = 0,
        [Description("All")] All = 1,
        [Description("Best score")] BestScore = 2,
        [Description("Lowest score")] LowestScore = 3,
        [Description("Smallest scale")] SmallestScale = 4,
        [Description("Largest scale")] LargestScale = 5,
        [Description("Optimal scale")] OptimalScale = 6,
        [Description("Largest angle")] LargestAngle = 7,
        [Description("Smallest angle")] SmallestAngle = 8,
        [Description("Angle closest to zero")] ClosestToZero = 9
    }

    [TypeConverter(typeof(CustomEnumTypeConverter<ENMetric>))]
    public enum ENMetric
    {
        [Description("Use polarity")] use_polarity = 0,
        [Description("Ignore global polarity")] ignore_global_polarity = 1,
        [Description("Ignore local polarity")] ignore_local_polarity = 2,
        [Description("Ignore color polarity")] ignore_color_polarity = 3
    }

    /// <summary>The automatic contrast modes; the values are shared with ENContrasts.</summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ENAutoContrasts>))]
    public enum ENAutoContrasts
    {
        [Description("auto")] auto = 0,
        [Description("auto_contrast")] auto_contrast = 1,
        [Description("auto_contrast_hyst")] auto_contrast_hyst = 2,
        [Description("auto_min_size")] auto_min_size = 3
    }

    /// <summary>Teach contrast: the automatic modes, then fixed levels (the Description is the text).</summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ENContrasts>))]
    public enum ENContrasts
    {
        [Description("auto")] auto = 0,
        [Description("auto_contrast")] auto_contrast = 1,
        [Description("auto_contrast_hyst")] auto_contrast_hyst = 2,
        [Description("auto_min_size")] auto_min_size = 3,
        [Description("10")] _10 = 4, [Description("20")] _20 = 5, [Description("30")] _30 = 6,
        [Description("40")] _40 = 7, [Description("50")] _50 = 8, [Description("60")] _60 = 9,
        [Description("70")] _70 = 10, [Description("80")] _80 = 11, [Description("90")] _90 = 12,
        [Description("100")] _100 = 13, [Description("110")] _110 = 14, [Description("120")] _120 = 15,
        [Description("130")] _130 = 16, [Description("140")] _140 = 17, [Description("150")] _150 = 18,
        [Description("160")] _160 = 19
    }
}
