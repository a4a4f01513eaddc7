using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    /// <summary>
    /// The four rotation quadrants, numbered implicitly from 0 to 3 in declaration order.
    /// </summary>
    public enum ENRotationQuadrant
    {
        I,
        II,
        III,
        IV
    }

    /// <summary>
    /// Test quadrants are shown in the UI by colour: A as Red and B as Blue.
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ENTestQuadrant>))]
    public enum ENTestQuadrant
    {
        [Description("Red")]
        A,

        [Description("Blue")]
        B
    }
}
