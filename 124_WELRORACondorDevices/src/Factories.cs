/*
 * Maps each of the six measurement-unit device types to its matching info type, and defines the
 * event argument classes that carry a changed unit or a changed sensor info. The two type arrays
 * list the pairs in the same order, so index i in one corresponds to index i in the other, and
 * MuTypeToMuInfoType gives the same pairing for one type at a time.
 */
using System;
using WELRORA.Lib;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorDevices
{
    public static class Factories
    {
        /// <summary>
        /// Each call builds a new array, so a caller may change the result without affecting later
        /// calls.
        /// </summary>
        public static Type[] GetAllMUInfoTypes()
        {
            return new Type[]
            {
            typeof(MUInfoLMU), typeof(MUInfoPMU), typeof(MUInfoRMU), typeof(MUInfoSMU), typeof(MUInfoTMU), typeof(MUInfoIMU)
            };
        }

        public static Type[] GetAllMUTypes()
        {
            return new Type[]
            {
            typeof(LMU), typeof(PMU), typeof(RMU), typeof(SMU), typeof(TMU), typeof(IMU)
            };
        }

        /// <summary>
        /// Uses == on Type, so only the exact type matches; a subclass of a listed type, an
        /// unlisted type or null all yield null.
        /// </summary>
        public static Type MuTypeToMuInfoType(Type muType)
        {
            if (muType == typeof(LMU))
                return typeof(MUInfoLMU);
            if (muType == typeof(PMU))
                return typeof(MUInfoPMU);
            if (muType == typeof(RMU))
                return typeof(MUInfoRMU);
            if (muType == typeof(SMU))
                return typeof(MUInfoSMU);
            if (muType == typeof(TMU))
                return typeof(MUInfoTMU);
            if (muType == typeof(IMU))
                return typeof(MUInfoIMU);
            return null;
        }
    }

    public class MuChangedEventArgs : EventArgs
    {
        public readonly IMeasurementUnit mu;

        public MuChangedEventArgs(IMeasurementUnit mu)
        {
            this.mu = mu;
        }
    }

    public class SensorChangedEventArgs : EventArgs
    {
        public readonly SensorInfo SensorInfo;

        public SensorChangedEventArgs(SensorInfo sensorInfo)
        {
            SensorInfo = sensorInfo;
        }
    }
}
