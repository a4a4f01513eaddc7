/*
 * Translates in both directions between a 0-based image-choice index and the number stored at that
 * position in a fixed six-entry table. Out-of-range indexes and unlisted numbers throw
 * VEyeCameraException with ImageFormatNotSupported.
 */
using System.Linq.Expressions;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CommonVisiosens
{
    public class ZoomfactorStuff
    {
        /// <summary>
        /// Lookups depend on position, so reordering entries changes both mappings, and the values
        /// must stay distinct for the reverse search to round-trip.
        /// </summary>
        static int[] imageChoiceThings = new int[]
        {
            10,     //          ImageChoiceZoomfactorX4.SelectedItem = "10";	    SelectedIndex = 0
            11,     //          ImageChoiceZoomfactorX2.SelectedItem = "11";	    SelectedIndex = 1
            12,     //          ImageChoiceZoomfactorX1.SelectedItem = "12";	    SelectedIndex = 2
            4,      //          ImageChoiceManual4.SelectedItem = "4";		    SelectedIndex = 3
            2,      //          ImageChoiceManual2.SelectedItem = "2";		    SelectedIndex = 4
            1       //          ImageChoiceManual1.SelectedItem = "1";		    SelectedIndex = 5
        };

        /// <summary>
        /// Index 0 gives 10 and index 5 gives 1; -1 or 6 throws.
        /// </summary>
        public static int ImageChoiceToIndex2ImageChoiceThing(int imageChoiceIndex)
        {
            if (imageChoiceIndex < 0 || imageChoiceIndex >= imageChoiceThings.Length)
                throw new VEyeCameraException(string.Format(
                    "{0}({1}): not supported", Utils45.GetNameOfCallingFunction(), imageChoiceIndex), ApplicationErrors.ImageFormatNotSupported);
            return imageChoiceThings[imageChoiceIndex];
        }

        /// <summary>
        /// Linear search returning the first matching position, so 11 gives 1 and 1 gives 5; 3 is
        /// not listed and throws.
        /// </summary>
        public static int ImageChoiceThingToIndex2ImageChoice(int imageChoiceThing)
        {
            for (int i = 0; i < imageChoiceThings.Length; i++)
            {
                if (imageChoiceThings[i] == imageChoiceThing)
                {
                    return i;
                }
            }
            throw new VEyeCameraException(string.Format(
                "{0}({1}): not supported", Utils45.GetNameOfCallingFunction(), imageChoiceThing), ApplicationErrors.ImageFormatNotSupported);
        }

    }
}
