/*
 * Declares the core of the measurement unit contract: serial number, the array of sensor assembly
 * slots with the active one and its index, homing state, sensor selection, and the rotational P
 * axis. Listeners learn that the active assembly changed through ActiveSensorAssemblyChanged.
 * Settings are copied from another command parser through Copy.
 */
using System;
using System.Windows;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The measurement unit (sensor head) on the Z axis: its sensor assembly slots, the active one
    /// and the rotational P axis.
    /// </summary>
    public partial interface IMeasurementUnit
    {
        string SerialNumber { get; }
        bool ConfigIsDirty { get; }
        ISensorAssembly ActiveSensorAssembly { get; }
        /// <summary>
        /// MaxNrOfSensorAssemblies is exposed separately from this array.
        /// </summary>
        ISensorAssembly[] SensorAssemblies { get; }
        int PositionIndexActiveSensor { get; }
        int HumanPositionIndexActiveSensor { get; }
        int MaxNrOfSensorAssemblies { get; }
        bool InBetween2Sensors { get; }
        IAxisRotational AxisP { get; }
        bool RunningInAutomation { get; set; }
        bool MustBeHomed { get; }
        bool OptimizedForCameraPosition { get; }

        event EventHandler<ActiveSensorAssemblyChangedEventArgs> ActiveSensorAssemblyChanged;

        void OptimizeForCalibration(bool optimize);
        void OptimizeForCameraPosition(bool optimize);
        void Home(bool unconditionally);
        void SelectSensorByPosition(int position);
        void Copy(IMuCommandParser muCandidate);
        /// <summary>
        /// Passed with "in", so the implementation gets a read-only reference and cannot replace
        /// the caller's variable.
        /// </summary>
        void SetExternalClampingProvider(in IClampingProvider clampingProvider);
        DeviceType GetDeviceType();
        /// <summary>
        /// The control size comes in as doubles, as WPF sizes are.
        /// </summary>
        UIElement GetUserControlMUPicture(double controlwidth, double controlheight);
    }
}
