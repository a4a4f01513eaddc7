using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    /// <summary>
    /// Enum for the type of picture that has to be taken.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ENPictureModes>))]
    public enum ENPictureModes : byte
    {
        /// <summary>
        /// Byte-backed picture timing. The Description texts are what the custom type converter can
        /// show.
        /// </summary>
        [Description("None")]
        None = 0,

        [Description("Before test")]
        BeforeTest = 1,

        [Description("After test")]
        AfterTest = 2,

        [Description("Before and after")]
        BeforeAndAfter = 3,

        [Description("When failed")]
        WhenFailed = 4
    }
}
