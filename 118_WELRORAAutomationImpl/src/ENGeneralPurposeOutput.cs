namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Defines all  General Purpose channels
    /// </summary>
    [global::System.ComponentModel.TypeConverter(typeof(global::WELRORA.UtilsManaged.CustomEnumTypeConverter<ENGeneralPurposeOutPut>))]
    public enum ENGeneralPurposeOutPut
    {
        /// <summary>
        /// 0
        /// </summary>
        [global::System.ComponentModel.Description("OC1 (Open Collector 1)")]
        Channel0,


        /// <summary>
        /// 1
        /// </summary>
        [global::System.ComponentModel.Description("OC2 (Open Collector 2)")]
        Channel1,

        /// <summary>
        /// 2
        /// </summary>
        [global::System.ComponentModel.Description("OC3 (Open Collector 3)")]
        Channel2,

        /// <summary>
        /// 3
        /// </summary>
        [global::System.ComponentModel.Description("OC4 (Open Collector 4)")]
        Channel3,  
        
    }
}
