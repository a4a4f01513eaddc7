/*
 * Ten ways to pick among found matches, numbered 0 to 9 with Nearest as the default; each
 * Description holds spaced display text, such as "Best score" for BestScore, through
 * CustomEnumTypeConverter.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Models
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENFindResult>))]
    public enum ENFindResult
    {
        [Description("Nearest")]
        Nearest = 0,

        [Description("All")]
        All = 1,

        [Description("Best score")]
        BestScore = 2,

        [Description("Lowest score")]
        LowestScore = 3,

        [Description("Smallest scale")]
        SmallestScale = 4,

        [Description("Largest scale")]
        LargestScale = 5,

        [Description("Optimal scale")]
        OptimalScale = 6,

        [Description("Largest angle")]
        LargestAngle = 7,

        [Description("Smallest angle")]
        SmallestAngle = 8,

        /// <summary>
        /// Displayed as "Angle closest to zero", the only Description that adds a word the member
        /// name lacks.
        /// </summary>
        [Description("Angle closest to zero")]
        ClosestToZero = 9
    }
}
