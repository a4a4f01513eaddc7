using System.Linq;

namespace AutomationModel
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Markup;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// All types of automation commands
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ENAutomationCommandTypes>))]
    public enum ENAutomationCommandTypes : byte
    {
        /// <summary>
        /// The automation move command
        /// </summary>
        [Description("Move")]
        Move = 0,

        /// <summary>
        /// The automation test command
        /// </summary>
        [Description("Test")]
        Test = 1,

        /// <summary>
        /// Moving to Test coordinate (same as moving except location is derived from test methods x and y distance)
        /// </summary>
        [Description("Test at position")]
        TestAtPosition = 2,

        /// <summary>
        /// The automation surface detection command
        /// </summary>
        [Description("Detect surface")]
        DetectSurface = 3,

        [Description("Lower limit")]
        LowerLimit = 4,

        [Description("Clear lower limit")]
        ClearLowerLimit = 5,

        /// <summary>
        /// Creation of new sample
        /// </summary>
        [Description("New sample")]
        NewSample = 6,

        /// <summary>
        /// Closes a sample, saves results and updates indexer
        /// </summary>
        [Description("Close sample")]
        CloseSample = 7,

        /// <summary>
        /// UseFiducialFromPreviousSample
        /// </summary>
        [Description("Use Fiducial/Reference")]
        UseFiducialReference = 8,

        /// <summary>
        /// The pattern
        /// </summary>
        [Description("Pattern")]
        Pattern = 9,

        /// <summary>
        /// The move sensor
        /// </summary>
        [Description("Sensor")]
        Sensor = 10,

        /// <summary>
        /// The vacuum control command
        /// </summary>
        [Description("Vacuum")]
        Vacuum = 11,

        /// <summary>
        /// The output command
        /// </summary>
        [Description("Output")]
        Output = 12,

        /// <summary>
        /// The Null command
        /// </summary>
        [Description("Null")]
        Null = 13,

        /// <summary>
        /// To open tweezer
        /// </summary>
        [Description("Open tweezer")]
        OpenTweezer = 14,

        /// <summary>
        /// To close tweezer
        /// </summary>
        [Description("Close tweezer")]
        CloseTweezer = 15,

        /// <summary>
        /// The wait command
        /// </summary>
        [Description("Wait")]
        Wait = 16,

        /// <summary>
        /// The fiducial entry
        /// </summary>
        [Description("Set Fiducial/Reference")]
        FiducialReference = 17,

        /// <summary>
        /// Define active sample, form and measuring method
        /// </summary>
        [Description("Set sample definition")]
        SetSampleDefinition = 18,

        /// <summary>
        /// Switch Light Sources on
        /// </summary>
        [Description("Control light sources")]
        ControlLightSources = 19,

        /// <summary>
        /// Adjust the picture mode
        /// </summary>
        [Description("Camera (photo/video)")]
        CameraSettings = 20,

        /// <summary>
        /// To display a comment that has no influence on automation
        /// </summary>
        [Description("Comment")]
        Comment = 21,

        /// <summary>
        /// To hook and unhook the sample at the sample arm.
        /// </summary>
        [Description("Autohook settings")]
        AutoHook = 22,

        /// <summary>
        /// Calls the reset method at the method
        /// </summary>
        [Description("Reset method")]
        ResetMethod = 23,

        /// <summary>
        /// The Test Image Processing Method
        /// </summary>
        [Description("Test (Image Processing)")]
        TestImageProcessing = 24,

        /// <summary>
        /// Setting a 2D offset, crossprocess
        /// </summary>
        [Description("Set offset")]
        Offset = 25,

        /// <summary>
        /// Adding an offset to the locations, crossprocess
        /// </summary>
        [Description("Move with offset")]
        MoveWithOffset = 26,

        /// <summary>
        /// Automation container that repeats its underlying commands X times
        /// </summary>
        [Description("Repeat pattern")]
        RepeatPattern = 27,

        /// <summary>
        /// Matrix container that contains the things to be done for this matrix
        /// </summary>
        [Description("Set matrix")]
        DefineMatrix = 28,

        /// <summary>
        /// A matrix related command
        /// </summary>
        [Description("Use Matrix [element]")]
        MatrixElement = 29,

        /// <summary>
        /// Rotation table command (degrees)
        /// </summary>
        [Description("Rotation table")]
        RotationTable = 30,

        /// <summary>
        /// Load leadframe
        /// </summary>
        [Description("Load leadframe")]
        LoadLeadframe = 31,

        /// <summary>
        /// Load multiple leadframes
        /// </summary>
        [Description("Load multiple leadframes")]
        LoadMultipleLeadframe = 32,

        /// <summary>
        /// Load leadframe remote
        /// </summary>
        [Description("Load leadframe remote")]
        LoadLeadframeRemote = 33,

        /// <summary>
        /// Unload leadframe
        /// </summary>
        [Description("Unload leadframe")]
        UnloadLeadframe = 34,

        /// <summary>
        /// It represents a setting for the creation of matrix during manual creation that another leadframe(or leadframe definition) is used from this element down in the automation.
        /// </summary>
        [Description("Set leadframe")]
        SetLeadframe = 35,

        /// <summary>
        /// It represents a selection command (from indexer/app rack structure) during normal automation to switch from 1 leadframe to another.
        /// </summary>
        [Description("Use leadframe")]
        UseLeadframe = 36,

        /// <summary>
        /// Entries 37 to 40 carry no Description, so the custom enum type converter has no display
        /// text attribute to use for them.
        /// </summary>
        IndexerClampMask = 37,

        IndexerUnclampMask = 38,

        IndexerClampGrippers = 39,

        IndexerUnclampGrippers = 40,

        /// <summary>
        /// The enum is byte-backed, so values must stay within 0 to 255. Each Description is the
        /// text that the custom type converter can show.
        /// </summary>
        [Description("Contactless jaw cleaner")]
        HeatedCleaner = 41,

        [Description("Set digital output")]
        SetDigitalOutput = 42,

        [Description("Move to one of the predefined special positions")]
        MoveSpecialPosition = 43,

        [Description("Ask matrix locations")]
        AskMatrixLocations = 44,

        [Description("Run another automation")]
        Automation = 45,

        [Description("Run halcon script")]
        RunHalconScript = 46,

        [Description("Tool inspection")]
        ToolInspection = 47,

        [Description("Export entry")]
        Export = 48,
    }
}
