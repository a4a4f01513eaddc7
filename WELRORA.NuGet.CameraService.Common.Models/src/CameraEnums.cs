namespace WELRORA.NuGet.CameraService.Common.Models
{
    /// <summary>
    /// What a camera is asked to do. Off is never requested: a mode is left by popping it. The
    /// code names the live modes and the focus and single-picture modes in more than one way;
    /// those names are one value.
    /// </summary>
    public enum CameraMode
    {
        Off,
        Streaming,
        AutoFocusing,
        TakingPicture,
        RecordingVideo,
        LiveImage = Streaming,
        LiveOverlay = Streaming,
        ContinuousAcquisition = Streaming,
        Focus = AutoFocusing,
        SingleTrigger = TakingPicture,
    }

    /// <summary>
    /// Image formats, as resolution per axis relative to the sensor and how it is reached: a
    /// centred area of interest (AOI) or subsampling. Default has no settings of its own.
    /// </summary>
    public enum ImageFormatType
    {
        Default,
        FullResolution,
        HalfResolutionAOI,
        HalfResolutionSubSampling2,
        QuarterResolutionAOI,
        QuarterResolutionSubSampling2,
        QuarterResolutionSubSampling4,
        QuarterResolutionAoi = QuarterResolutionAOI,
    }

    /// <summary>
    /// Gain channels. The names are the entries of the cameras' gain selectors.
    /// </summary>
    public enum GainType
    {
        All,
        Red,
        Green,
        Blue,
        AnalogAll,
        AnalogRed,
        AnalogGreen,
        AnalogBlue,
        DigitalAll,
        DigitalRed,
        DigitalGreen,
        DigitalBlue,
        AllAnalog,
        AllRedAnalog,
        AllGreenAnalog,
        AllBlueAnalog,
        RedAnalog,
        GreenAnalog,
        BlueAnalog,
        MasterAnalog,
        SensorAnalog,
        SensorDigital,
        IspAnalog,
        IspDigital,
        Hardware,
        Misc,
    }

    public enum CameraAutoSetting
    {
        Off,
        Once,
        Continuous,
    }

    public enum ColorCorrectionMatrixType
    {
        sRGB,
        Adobe,
        CIERGB,
        Custom,
        UserDefined,
    }

    public enum ColorCorrectionMode
    {
        Off,
        On,
        Colorcorrection,
        IntensityDependend,
    }

    /// <summary>
    /// Where subsampling is done (GenICam SubsamplingSource / BinningSource entries).
    /// </summary>
    public enum SubSamplingSource
    {
        Sensor,
        Region0,
        ImageSize,
    }
}
