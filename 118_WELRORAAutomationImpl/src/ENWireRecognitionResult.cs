namespace WELRORA.AutomationImpl
{

    /// <summary>
    /// Possible actions if wire was not recognized during WireTestBeforeTest node
    /// </summary>
    [global::System.ComponentModel.TypeConverter(typeof(global::WELRORA.UtilsManaged.CustomEnumTypeConverter<ENWireRecognitionResult>))]
    public enum ENWireRecognitionResult
    {
        /// <summary>
        /// Skip measurement
        /// </summary>
        [global::System.ComponentModel.Description("Skip measurement")]
        SkipMeasurementIfWireNotFound,
        /// <summary>
        /// Stop automation
        /// </summary>
        [global::System.ComponentModel.Description("Stop automation")]
        StopAutomationIfWireNotFound
    }
}
