/*
 * Named numeric values for variables, each given explicitly and grouped by the section comments.
 * The number defines each member, not its position, so moving a line changes nothing but editing a
 * value changes that member's number.
 */
namespace WELRORA.SecsGemUsingFabLink.Helper
{
    public enum CustomVariable
    {
        // Maintain Operating Mode
        Clock = 10,
        ControlState = 11,
        EventsEnabled = 12,
        PreviousControlState = 13,
        PreviousProcessState = 14,
        ProcessState = 15,
        
        // Image
        HostImageLocationPath = 312,

        // Wafer
        TestResultDistance = 313,
        /// <summary>
        /// The wafer group runs from 313 to 327 without gaps, directly after HostImageLocationPath
        /// at 312.
        /// </summary>
        MaterialNumber = 314,
        Charge = 315,
        WeldingTimeStamp = 316,
        WeldingEquipment = 317,
        WTPosition = 318,
        PPID = 319,
        LotId =320,
        ToolCounter = 321,//Assembly Tool Counter  
        TouchdownHeight = 322,
        FirstMeasurementPicture = 323,
        SecondMeasurementPicture = 324,
        TestDesignation = 325,
        TestModule = 326,
        LastMeasurement = 327,

        // Change Process Program
        PPChangeState = 2006,

        // Alarm
        AlarmMajorErrorNumber = 20000,
        AlarmMinorErrorNumber = 20001,
        AlarmDetailedMessage = 20002,

        //Test Results
        TestStartTime = 20010,
        TestSensorName = 20011,
        TestResultPeakForce = 20012,
        GradingPercentage = 20013,
        MeasurementFailed = 20014,
        TestResultPeakForceFail = 20015,
        ResultcodeNr = 20016,
        SampleId = 20017,//Equipment Result
        MeasurementId = 20018,//Equipment Result
        /// <summary>
        /// In the test results group, 20019 and 20022 are skipped.
        /// </summary>
        PPChangeName = 20020,
        PPChangeStatus = 20021,
        PPExecName = 20023,

        /// <summary>
        /// These values leave 20042 and 20043 unused between TestSpeed and ProcessedMapData.
        /// </summary>
        ShearHeight = 20040,
        TestSpeed = 20041,
        ProcessedMapData = 20044,
        MaterialDesignType = 20045,
        SampleResultImc = 20046,

        //SubstrateID
        TestResultPercentage = 20060,
        TestResultPercentageFail = 20061,
        StripID = 20070,

        ProcessedCount = 20081,
    }
}
