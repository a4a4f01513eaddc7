/*
 * Two plain data holders, each pairing a display text with a boolean flag that marks whether that
 * option is picked.
 */
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.PatternRecognition.ViewModel
{
    public class ShapeModelChoice
    {
        public string ChoiceText { get; set; }

        public bool Choice { get; set; }
    }
    public class FindOrTeachChoice
    {
        public string ChoiceText { get; set; }

        public bool Choice { get; set; }
    }
}
