using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interface to manage measurement units, used by user control XamlBaseMeasurementBoard.
    /// </summary>
    [ComVisible(false)]
    public interface IBaseMeasurementUnit
    {
        /// <summary>
        /// Occurs when the progress of the action (e.g. Initializing) has changed.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Get the name of the measurement unit.
        /// </summary>
        /// <returns>Name of the measurement unit</returns>
        string Name { get;}

        /// <summary>
        /// Serial number of the measurement unit.
        /// </summary>
        /// <returns>Serial number of the measurement unit</returns>
        string SerialNumber { get;}

        /// <summary>
        /// Provides the type of measurement unit
        /// </summary>
        MeasurementUnitType MuType { get;}

        /// <summary>
        /// Get the availability of the measurement unit.
        /// </summary>
        /// <returns>Availability of the measurement unit</returns>
        bool Ok { get; }

        /// <summary>
        /// Receive a usercontrol for manual controlling eg. moving the axes of the machine. This is only valid after a succesfull init.
        /// </summary>
        /// <param name="machineParameters">The machine parameters</param>
        /// <returns>a user control for manual controlling eg. moving the axes of the machine</returns>
        UserControl GetUserControlManualControl(MachineParameters machineParameters);

        /// <summary>
        /// Get the window to edit MeasurementUnit attributes
        /// </summary>
        /// <param name="muInfoSaver">A pointer to the element which saves the measurementunit to the settings file</param>
        /// <param name="ownerWindow">The owner window</param>
        /// <param name="machineParameters">The machine parameters</param>
        /// <returns>The window to edit MeasurementUnit attributes</returns>
        Window GetWindowForEditingMU(IMuInfoSaver muInfoSaver, Window ownerWindow, MachineParameters machineParameters);

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Determines whether the measurement unit meets the requirements
        /// Activates the right sensor for the method, including tools
        /// </summary>
        /// <param name="muRequirements">The mu requirements.</param>
        /// <returns>
        /// 	<c>true</c> if [meets requirements] [the specified mu requirements]; otherwise, <c>false</c>.
        /// </returns>
        bool MeetsRequirements(MeasurementUnitRequirements muRequirements);

        /// <summary>
        /// Finds the position by index.
        /// </summary>
        /// <param name="index">The index of the sensor in the sensor collection. This index is given by the Condor so this method must mean the same.</param>
        /// <param name="positionId">The position id.</param>
        /// <param name="mustBeChanged">if set to <c>true</c> [index is changed].</param>
        /// <param name="mustBeInUnloadPositionToChangeSensor">if set to <c>true</c> [must be changed and unloaded that sensor].</param>
        /// <returns>
        /// 	<c>true</c> if found sensor, otherwise <c>false</c>.
        /// </returns>
        bool FindSensorByIndex(int index, out int positionId,out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor);

        /// <summary>
        /// Find the best sensor and tools.
        /// </summary>
        /// <param name="muRequirements">The collection of sensor and tool requirements of a sample</param>
        /// <param name="positionId">optional sensor id</param>
        /// <param name="mustBeChanged">true if a tool change is required</param>
        /// <param name="mustBeInUnloadPositionToChangeSensor">true if before changing a tool the bondhead shoul be in a certain safe position</param>
        /// <param name="bestSensor">the sensor data</param>
        /// <returns>true if an appropriate sensor is found, otherwise false.</returns>
        bool FindBestSensorAndTools(System.Collections.Generic.ICollection<MeasurementUnitRequirements> muRequirements, out int positionId, out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor, out SensorInfo bestSensor);

        /// <summary>
        /// Sets the tools to the given sensordata
        /// </summary>
        /// <param name="positionId">The position id</param>
        void SelectSensorBySensorInfo(int positionId);

        /// <summary>
        /// Let the measurement unit do an xmlwrite (serialization) of itself to the given directory
        /// </summary>
        /// <param name="directory">directory to which the xmlwrite is written</param>
        void XmlWrite(string directory);
    }

}
