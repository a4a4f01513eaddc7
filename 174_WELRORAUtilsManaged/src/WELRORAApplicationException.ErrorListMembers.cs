using System.Globalization;

namespace WELRORA.UtilsManaged
{
    // Members the main program (117) reads when it lists an error and looks up its override.
    public partial class WELRORAApplicationException
    {
        /// <summary>
        /// "category.number" (the category as its number), the key of the error list and the error-override table.
        /// </summary>
        public string CombinedErrorNumber => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", (int)ErrorCategory, ErrorNumber);

        /// <summary>
        /// True when the exception has a category or number of its own, so it can be told apart from others.
        /// </summary>
        public bool IsDistinguishable => ErrorCategory != ErrorCategory.Other || ErrorNumber != 0;

        public bool SoundBuzzer { get; set; }

        /// <summary>
        /// The lowest operator level (EnOperatorLevel as a number) that may clear the error.
        /// </summary>
        public int MinimumOperatorLevelToClear { get; set; }
    }
}
