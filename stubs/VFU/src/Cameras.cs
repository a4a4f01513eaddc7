// Stand-in for the camera model classes V024Cam (HDR sensor) and M033Cam of the VFU (Visiosens
// vEye) camera SDK, with the members this program calls on them. No camera is found here, so
// they are abstract: nothing creates them.
using VFU.SelfDescribingInformation;

namespace VFU.V024
{
    public abstract class V024Cam
    {
        public abstract void IntegrationTimeGet(out int integrationRegValue);
        public abstract void IntegrationTimeSet(int integrationRegValue);
        public abstract void HDR_OnOff(bool on);
        public abstract void HDR_OnOff_Status(out bool on);
        public abstract void HDR_AutoAdjust_Set(bool autoAdjust);
        public abstract void HDR_AutoAdjust_Status(out bool autoAdjust);
        public abstract void HDR_NumberOfKnees_Set(bool twoKnees);
        public abstract short HDR_NumberOfKnees_Status();
        public abstract void HDR_KneeTimes_RegValues_Set(short[] shutterWidths);
        public abstract short[] HDR_KneeTimes_RegValues_Status();
        public abstract void HDR_KneeVoltages_RegValues_Set(short[] voltages);
        public abstract short[] HDR_KneeVoltages_RegValues_Status();
        public abstract void HDR_KneeRatioTimes_Set(short[] ratios);
        public abstract short[] HDR_KneeRatioTimes_Status();
    }
}

namespace VFU.M033
{
    public abstract class M033Cam
    {
        public abstract void VerticalBlankingLinesGet(out int verticalBlankingLines);
        public abstract void VerticalBlankingLinesSet(int verticalBlankingLines, out bool supported, out VerticalBlankingLinesInfo info);
    }
}
