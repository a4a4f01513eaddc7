using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace WELRORA.Lib
{
    /// <summary>
    /// Base contract for every measurement unit. It is kept out of COM, so only managed callers see
    /// it.
    /// </summary>
    [ComVisible(false)]
    public interface IBaseMeasurementUnit
    {
        #region Events

        event ProgressChangedEventHandler ProgressChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// The name of the measurement unit.
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Serial number of the measurement unit.
        /// </summary>
        string SerialNumber
        {
            get;
        }

        /// <summary>
        /// Flags for the current measurement unit.
        /// </summary>
        MeasurementUnitType MuType
        {
            get;
        }

        bool Ok
        {
            get;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Both methods build WPF elements, so they must be called on the UI thread that owns
        /// ownerWindow.
        /// </summary>
        UserControl GetUserControlManualControl(Window ownerWindow, MachineParameters machineParameters);
        Window GetWindowForEditingMU(IMuInfoSaver muInfoSaver, Window ownerWindow, MachineParameters machineParameters);

        void Initialize();

        /// <param name="muRequirements">significant flags: Revolving, Pull, Shear, Lift</param>
        bool MeetsRequirements(MeasurementUnitRequirements muRequirements);

        /// <summary>
        /// All three out flags must be honoured by the caller before selecting the sensor, because
        /// a change may need the unload position first.
        /// </summary>
        bool FindSensorByIndex(int index, out int positionId, out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor);

        /// <summary>
        /// The whole collection of requirements is weighed together, so one sensor and tool set can
        /// serve several methods.
        /// </summary>
        bool FindBestSensorAndTools(System.Collections.Generic.ICollection <MeasurementUnitRequirements> muRequirements, out int positionId, out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor, out SensorInfo bestSensor);

        void SelectSensorBySensorInfo(int positionId);

        /// <param name="directory">the directory where the file should be stored</param>
        void XmlWrite(string directory);

        #endregion Methods
    }
}
