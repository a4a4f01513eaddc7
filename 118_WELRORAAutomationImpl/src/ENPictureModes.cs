namespace WELRORA.AutomationImpl 
{

    /// <summary>
    /// Describes when to take picture.
    /// </summary>
    [global::System.ComponentModel.TypeConverter(typeof(global::WELRORA.UtilsManaged.CustomEnumTypeConverter<ENPictureModes>))]
    public enum ENPictureModes: byte
    {
        /// <summary>
        /// None
        /// </summary>
        [global::System.ComponentModel.Description("None")]
        None,
        /// <summary>
        /// before test
        /// </summary>
        [global::System.ComponentModel.Description("Before test")]
        BeforeTest,
        /// <summary>
        /// after test
        /// </summary>
        [global::System.ComponentModel.Description("After test")]
        AfterTest,
        /// <summary>
        /// before and after
        /// </summary>
        [global::System.ComponentModel.Description("Before and after")]
        BeforeAndAfter,
        /// <summary>
        /// When failed
        /// </summary>
        [global::System.ComponentModel.Description("When failed")]
        WhenFailed,
    }
}
