using System;

namespace WELRORA.Lib
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnLinearAxis
    {
        X = 0,
        Y = 1,
        Z = 2,
        // will rotational axes have Short names??
    };

    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnRotationalAxis
    {
        /// <summary>
        /// The rotational axes carry on numbering after the linear ones, so the values 0 to 4
        /// together cover X, Y, Z, P and T without overlap.
        /// </summary>
        P = 3, 
        T = 4,
        // will rotational axes have Short names??
    };

    [Flags]
    public enum EnAction : uint
    {
        None = 0,
        Abort = 1,
        AskRetry = 2,
        DisableManualMove = 4,
    };


    [Flags]
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum EnDeviceStatus : byte
    {
        /// <summary>
        /// As a Flags byte, both Ok and Initializing can be set at once, giving 3.
        /// </summary>
        Ok = 1,
        Initializing = 2,
    };

    //! The test state - not started, single press, 
    //! finished or aborted.
    public enum EnFatigueTestState 
    { 
        None, 
        SingleImpactFinished, 
        CompleteTestFinished, 
        Aborted,
    };

	///Result
	///  - Pass
	///  - Fail
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum EnResult : byte
    {
        /// <summary>
        /// Pass is 0 and Fail is 1, so a zero byte reads as a pass.
        /// </summary>
        Fail    = 1,
        Pass    = 0,
    };
    //! ResultCode:
    // None, PadLift, Intermetallic break.

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum EnResultCode
    {
        None = 0,
        PadLift = 2,
        IntermetallicBreak = 4
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ForceMeasurementResult
    { 
        Peak,
        End
    }

	///This structure defines the Sensorstatus Information CalibrationDate: date
	///  OK - Sensor Ok
	///  #CalibrationExpired - Sensor Out of Calibration
    [Flags]
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum EnSensorStatus : byte
    {
        Ok = 1,
        CalibrationExpired = 2,
    };

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum EnPower : byte
    {
        /// <summary>
        /// On is 0 and Off is 1, so a zero byte means power is on.
        /// </summary>
        On = 0,
        Off = 1,
    }

    [Flags]
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ENFailCodes
    {
        /// <summary>
        /// None is 1, not 0, so a zeroed value is not None, and flag tests need to take this into
        /// account.
        /// </summary>
        None = 1,
        Failed = 2,
        Disabled = 4,
        Reject = 8,
        Remark = 16
    };

	///Erroribject
    public enum EnError : uint
    {
        None = 0, 
        Exception = 1, 
        Timeout = 2,
        Aborted = 3,
        NoCommunicationWithCondor = 4, //**
        TouchdownFailure = 5,
        GeneralError = 6,
        ToolProtectionError = 7,

        /// <summary>
        /// Values 8, 10 and 13 are unused. The numbers here are kept as they stand rather than
        /// packed together.
        /// </summary>
        CommunicationError = 9,

        ToolNotDetected = 11,
        ProgramToolFailure = 12,
        Info = 14, // The event was memorised in the system information without the user having to intervene.
        Warning = 15, // The occurence of the error has no adverse effect; Programme execution continues on the next warning error.
        FileFormatError = 16, // Error format of file, when reading or writing, e.g. programme files or measurement files.
        BinaryFormatError = 17 //Error in binary data format, e.g. for reading writing sensor parameters.
    };

	///Human interface objekt
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum CondorCommand
    {
        // Standard 0..15
        GetInterfaceVersionTimeStamp = 36,

        SetLogFile = 37,

        Initialize = 1,       ///Standards Commands Intialize Environment. Go to operational statuse

        HomeAxes = 10,

        GetState = 4,                  /// Input the machine status struct. OUT: The 16bit state as numbers //Return Code only

        GetTextualState = 14, //role seems to have changed over the years        

        GetNumberOfErrors = 34,         /// Return the number of errors in the buffer  
        GetError = 18,

        ManualControl = 5,             /// Return the less accurate not trigger finished  event to the user if it is set.
        ExternalControl = 9,             /// Set the machine status to Extecrnal control by automation. Only Position request are exepted

        // Positioning Commands 
        // All position commands are of type real 0.0-1.0. The dimension will be in mm
        GetPosition = 2,               /// Input a pointer to the machine position
        GetLinearPosition = 20,           /// Get linear axis position.
        GetRotationalPosition = 21,           /// Get rotational axis position

        GetAllPositions = 11,  /// Get position of all axes.

        SetPosition = 3,               /// call attr Buffer structure byte, . Constants is x,y,z.
        SetLinearPosition = 22,       /// Select Linear Var and only set (Position);
        SetRotationalPosition = 23,       /// Select Rotational Var and only set (Position)                

        SetAllPositions = 16,

        GetCurrentForce = 24,

        // Test Commands
        SendMethod = 12,             /// Method send to without confirmation from user.
        SelectSensorByMethod = 13,        /// Set toolprotectionsscheme by selecting sensor type

        // For comparing the results of the JiT method/ Condor unit conversion.
        SelectSensorByIndex = 32,

        /// <summary>
        /// The argument picks the action: 0 start, 1 single, 2 abort a pull or press test, 3 return
        /// to zero.
        /// </summary>
        StartTesting = 6,            /// Testing control cmmand 0 start, 1 single, 2 abort pull / press test, 3 return to zero

        RetrieveMeasurementResults = 8,  /// Measurement data packed in a structure 

        // Standard 16..31 : Reset command
        Reset = 17,
        RecoverFromToolProtectionError = 25,       /// Recover before changing axis position. Power, Devicestatus set to 0
        Abort = 19,

        SetLight = 26,     /// Set Welder Light Level

        GetWorkAreaLinearAxis = 27,               /// Get the limits of the work area
        GetWorkAreaRotationalAxis = 28,               /// Get the limits of the work area

        GetIndexCurrentSensor = 29,               /// Get the needed info not included in the msgAnswerStr                
        GetNumberOfSensors = 30,               /// Get the needed info not included in the msgAnswerStr                
        GetSensorInfo = 31,               /// Get the needed info not included in the msgAnswerStr                

        // Other obsolete commands. Kept to make compilable
        NullADConverter = 33,						/// Obsolete = should be removed in the future
        SetDefaultToolProtectionLimit = 35,		/// Obsolete = should be removed in the future

        // new in 10.7
        SetResultsDirectory = 38,

        GetMaxNumberOfAxes = 39,

        GetAxisInformation = 40,
    };

    public enum Checkmark 
    { 
        None, 
        ExternalTriggerIncrement, 
		ExternalTriggerDecrement,
		TestStart,
		TestEnd,
		StepbackStart,
		StepbackEnd 
    }
}
