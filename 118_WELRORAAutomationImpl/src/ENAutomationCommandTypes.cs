namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Defines all automation commands supported by the automation engine.
    /// </summary>
    [global::System.ComponentModel.TypeConverter(typeof(global::WELRORA.UtilsManaged.CustomEnumTypeConverter<ENAutomationCommandTypes>))]
    public enum ENAutomationCommandTypes : byte
    {
        /// <summary>
        /// move node
        /// </summary>
        [global::System.ComponentModel.Description("Move")]
        Move,

        /// <summary>
        /// test node
        /// </summary>
        [global::System.ComponentModel.Description("Test")]
        Test,

        /// <summary>
        /// detect surface node
        /// </summary>
        [global::System.ComponentModel.Description("Detect surface")]
        DetectSurface,

        /// <summary>
        /// set lower limit node
        /// </summary>
        [global::System.ComponentModel.Description("Lower limit")]
        LowerLimit,

        /// <summary>
        /// clear lower limit node
        /// </summary>
        [global::System.ComponentModel.Description("Clear lower limit")]
        ClearLowerLimit,

        /// <summary>
        /// new sample node
        /// </summary>
        [global::System.ComponentModel.Description("New sample")]
        NewSample,

        /// <summary>
        /// close sample node
        /// </summary>
        [global::System.ComponentModel.Description("Close sample")]
        CloseSample,

        /// <summary>
        /// use fiducial/reference node
        /// </summary>
        [global::System.ComponentModel.Description("Use Fiducial/Reference")]
        UseFiducialReference,

        /// <summary>
        /// pattern node
        /// </summary>
        [global::System.ComponentModel.Description("Pattern")]
        Pattern,

        /// <summary>
        /// sensor node
        /// </summary>
        [global::System.ComponentModel.Description("Sensor")]
        Sensor,

        /// <summary>
        /// vacuum node
        /// </summary>
        [global::System.ComponentModel.Description("Vacuum")]
        Vacuum,

        /// <summary>
        /// output node
        /// </summary>
        [global::System.ComponentModel.Description("Output")]
        Output,

        /// <summary>
        /// null node
        /// </summary>
        [global::System.ComponentModel.Description("Null")]
        Null,

        /// <summary>
        /// open tweezer node
        /// </summary>
        [global::System.ComponentModel.Description("Open tweezer")]
        OpenTweezer,

        /// <summary>
        /// close tweezer node
        /// </summary>
        [global::System.ComponentModel.Description("Close tweezer")]
        CloseTweezer,

        /// <summary>
        /// wait node
        /// </summary>
        [global::System.ComponentModel.Description("Wait")]
        Wait,

        /// <summary>
        /// set fiducial/reference node
        /// </summary>
        [global::System.ComponentModel.Description("Set Fiducial/Reference")]
        FiducialReference,

        /// <summary>
        /// set sample definition node
        /// </summary>
        [global::System.ComponentModel.Description("Set sample definition")]
        SetSampleDefinition,


        /// <summary>
        /// control light sources
        /// </summary>
        [global::System.ComponentModel.Description("Control light sources")]
        ControlLightSources,

        /// <summary>
        /// camera settings node
        /// </summary>
        [global::System.ComponentModel.Description("Camera (photo/video)")]
        CameraSettings,

        /// <summary>
        /// comment node
        /// </summary>
        [global::System.ComponentModel.Description("Comment")]
        Comment,

        /// <summary>
        /// autohook node
        /// </summary>
        [global::System.ComponentModel.Description("Autohook settings")]
        AutoHook,

        /// <summary>
        /// reset method node
        /// </summary>
        [global::System.ComponentModel.Description("Reset method")]
        ResetMethod,

        /// <summary>
        /// test image processing node
        /// </summary>
        [global::System.ComponentModel.Description("Test (Image Processing)")]
        TestImageProcessing,

        /// <summary>
        /// offset node
        /// </summary>
        [global::System.ComponentModel.Description("Set offset")]
        Offset,

        /// <summary>
        /// move with offset node
        /// </summary>
        [global::System.ComponentModel.Description("Move with offset")]
        MoveWithOffset,

        /// <summary>
        /// repeat pattern node
        /// </summary>
        [global::System.ComponentModel.Description("Repeat pattern")]
        RepeatPattern,

        /// <summary>
        /// set matrix node
        /// </summary>
        [global::System.ComponentModel.Description("Set matrix")]
        DefineMatrix,

        /// <summary>
        /// matrix element
        /// </summary>
        [global::System.ComponentModel.Description("Use Matrix [element]")]
        MatrixElement,

        /// <summary>
        /// rotation table
        /// </summary>
        [global::System.ComponentModel.Description("Rotation table")]
        RotationTable
    }
}
