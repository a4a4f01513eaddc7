namespace WELRORA.Rorze.WaferLoader
{
    // The messages of the RORZE wafer loader link, shared by the loader module and its simulator
    // (105). A message is the member name after its start character ('@' command, '#' reply,
    // '$' event). The simulator names several messages differently: those names are aliases of
    // the same value, so either name is understood when read. Where the loader sends the name of
    // one enum in a message that is read as another enum, the receiving enum also carries the
    // sender's names. A value with aliases is written with the name the runtime's ToString picks,
    // which may be either of its names.

    /// <summary>
    /// Commands the wafer loader sends to the tester ('@'), answered with '#' and the same name.
    /// </summary>
    public enum CommandFromWaferLoader
    {
        Hello,
        Stop,
        Abort,
        Pause,
        Resume,
        MachineType,
        SoftwareVersion,
        Status,
        Alarm,
        RecipeList,
        StoreRecipe,
        PrepareToReceiveWafer,
        PutWaferFinish,
        ProcessWafer,
        GetWaferFinish,
        UnloadWafer,
        HoldWaferToLiftingPins,
        HoldWaferToWorkholder,
        EjectWaferLiftingPins,
        SendIOStatus,
        DeleteRecipeByName,
        DeleteAllRecipes,
        SendRecipeFromEqToEfem,
        SendRecipeFromEfemToEq,
        EnableMoveToUnloadAutomatically,
        GetParameters,
        RecipeBody,
        ECID,
        GetNumberOfMethods,
        GetParametersMethodNr,
        ModeLock,
        BondTesterRequestRecipeListStringList,
        BondTesterProcessWaferManually,
        BondTesterProcessWaferAutomatically,

        BondTesterRequestType = MachineType,
        BondTesterRequestSoftwareVersion = SoftwareVersion,
        BondTesterRequestStatus = Status,
        TesterStatus = Status,
        BondTesterRequestAlarm = Alarm,
        BondTesterRequestRecipeList = RecipeList,
        BondTesterStoreSetting = StoreRecipe,
        BondTesterPrepareToReceiveWafer = PrepareToReceiveWafer,
        BondTesterPutWaferFinish = PutWaferFinish,
        BondTesterProcessWaferFinish = ProcessWafer,
        BondTesterGetWaferFinish = GetWaferFinish,
        BondTesterUnloadWaferFinish = UnloadWafer,
        BondTesterHoldWaferToLiftingPins = HoldWaferToLiftingPins,
        BondTesterHoldWaferToWorkHolder = HoldWaferToWorkholder,
        BondTesterEjectWaferLiftingPins = EjectWaferLiftingPins,
        BondTesterRequestIO = SendIOStatus,
        BondTesterDeleteRecipe = DeleteRecipeByName,
        BondTesterDeleteAllRecipes = DeleteAllRecipes,
        BondTesterDownloadRecipe = SendRecipeFromEqToEfem,
        BondTesterUploadRecipe = SendRecipeFromEfemToEq,
        AskForWaferMovedToUnloadAutomatedOrSemiAutomated = EnableMoveToUnloadAutomatically,
        BondTesterRequestGetParameters = GetParameters,
        BondTesterRequestGetParametersAllMethods = GetNumberOfMethods,
        BondTesterResponseNumberOfMethods = GetParametersMethodNr,
        AskForModelockSwitched = ModeLock,
    }

    /// <summary>
    /// Commands the tester sends to the wafer loader ('@'), answered with '#' and the same name.
    /// </summary>
    public enum CommandFromSigmaToWaferLoader
    {
        MachineType,
        SoftwareVersion,

        RequestAssemblyName = MachineType,
        RequestAssemblyVersion = SoftwareVersion,
    }

    /// <summary>
    /// Events the tester sends to the wafer loader unasked ('$').
    /// </summary>
    public enum MessagesToWaferLoader
    {
        Status,
        Auto,
        ProcessStart,
        ProcessFinish,
        Result,
        UnloadWafer,
        BondTesterStatus,
        BondtesterOnline,
        Alarm,

        TesterStatus = Status,
        BondtesterOnlineRemote = Auto,
        ProcessResult = ProcessFinish,
        SendIOStatus = BondTesterStatus,
        BondTesterRequestIO = BondTesterStatus,
    }

    /// <summary>
    /// The tester's state as the status message reports it.
    /// </summary>
    public enum TesterStatus
    {
        Idle = 0,
        Action = 1,
        Alarm = 2,

        /// <summary>
        /// The simulator's name of the alarm state; it asks for the alarm text when it sees it.
        /// </summary>
        AlarmInterlock = Alarm,
    }

    /// <summary>
    /// The kind of wafer the loader brings: "N" normal, "F" framed.
    /// </summary>
    public enum WaferType
    {
        Unknown,
        Normal,
        Framed,
    }

    /// <summary>
    /// Whether the loader tells the wafer type (it does when PrepareToReceiveWafer carries one).
    /// </summary>
    public enum WaferTypeSupport
    {
        NormalOnly,
        NormalAndFramed,
    }
}
