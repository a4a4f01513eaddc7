// Stand-in for the self-describing value ranges of the VFU (Visiosens vEye) camera SDK
// (namespace VFU.SelfDescribingInformation), with the fields this program reads.
namespace VFU.SelfDescribingInformation
{
    public struct ParaInfoFloat
    {
        public double DefaultValue;
        public double MinValue;
        public double MaxValue;
    }

    public struct ParaInfoInteger
    {
        public int DefaultValue;
        public int MinValue;
        public int MaxValue;
    }

    public struct ParaInfoText
    {
        public int MinLength;
        public int MaxLength;
    }

    public struct AutoBrightnessRoiInfo
    {
    }

    public struct AutoBrightnessSpeedFactorInfo
    {
        public ParaInfoFloat SpeedFactor;
    }

    public struct AutoBrightnessTargetBrightnessInfo
    {
        public ParaInfoFloat TargetBrightness;
    }

    public struct CameraNameInfo
    {
    }

    public struct GainInfo
    {
        public ParaInfoFloat gainFactor;
    }

    public struct GainRegInfo
    {
        public ParaInfoInteger gainRegValue;
    }

    public struct ImageRoiInfo
    {
    }

    public struct ImageRoiInfoExt
    {
    }

    public struct IntegrationTimeRegInfo
    {
        public ParaInfoInteger integrationRegValue;
    }

    public struct LedPWMInfo
    {
        public ParaInfoInteger pwmValue;
    }

    public struct LedPrescalerInfo
    {
        public ParaInfoInteger prescalerValue;
    }

    public struct OperationDeviceInfo
    {
        public string DeviceName;
        public string DeviceType;
        public string VendorName;
        public string PlatformName;
        public string Performance;
    }

    public struct PixelClockInfo
    {
        public ParaInfoInteger FrequencyMHz;
    }

    public struct StrobeDelayRegInfo
    {
        public ParaInfoInteger StrobeDelayRegValue;
    }

    public struct StrobeDurationRegInfo
    {
        public ParaInfoInteger StrobeDurationRegValue;
    }

    public struct TriggerDelayRegInfo
    {
        public ParaInfoInteger TriggerDelayRegValue;
    }

    public struct UserFlashInfo
    {
        public ParaInfoText Text;
    }

    public struct VerticalBlankingLinesInfo
    {
        public ParaInfoInteger verticalBlankingLines;
    }

    public struct WhiteBalanceFactorsInfo
    {
        public ParaInfoFloat RedFactor;
        public ParaInfoFloat GreenFactor;
        public ParaInfoFloat BlueFactor;
    }
}
