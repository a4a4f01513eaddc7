namespace WELRORA.AutomationImpl
{

    /// <summary>
    /// Defines sample quadrant,  used to control hook movement during TEST operation
    /// </summary>
    [global::System.ComponentModel.TypeConverter(typeof(global::WELRORA.UtilsManaged.CustomEnumTypeConverter<ENTestQuadrant>))]
    public enum ENTestQuadrant
    { 
        /// <summary>
        /// Red
        /// </summary>
        [global::System.ComponentModel.Description("Red")]
        A,

        /// <summary>
        /// Blue
        /// </summary>
        [global::System.ComponentModel.Description("Blue")]
        B
    }

}
