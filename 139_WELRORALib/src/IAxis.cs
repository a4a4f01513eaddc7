using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interface which must be implemented by a <see cref="IAxis"/> class
    /// </summary>
    [ComVisible(false)]
    public interface IAxis
    {
        /// <summary>
        /// Occurs when the progress of the action (e.g. Homing) has changed.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Move towards home position until homing watch dog or homing limit switch for movement signals homing start.
        /// </summary>
        void Home();

        /// <summary>
        /// Name of the device's. Has to be the same as the name of the linear or rotational axis. E.g. "X"
        /// </summary>
        string Name   {get;}
        /// <summary>
        /// Offset position of the home position. E.g. "5"
        /// </summary>
        string HomeOffsetPosition { get; }
        /// <summary>
        /// maximum position of the axis E.g. "300"
        /// </summary>
        string WorkAreaMax { get; }
        /// <summary>
        /// minimum position of the axis E.g. "0"
        /// </summary>
        string WorkAreaMin { get; }
        /// <summary>
        /// number of steps megahertz per impulse
        /// </summary>
        string DistancePerStep { get; }
        /// <summary>
        /// max speed of the axis E.g. "5"
        /// </summary>
        string MaxSpeed { get; }
        /// <summary>
        /// max speed of the axis E.g. "5"
        /// </summary>
        string MaxSpeedWithoutRamp { get; }
        /// <summary>
        /// max speed when the device's is manual controlled E.g. "5"
        /// </summary>
        string MaxSpeedWhenManuallyControlled { get; }

        /// <summary>
        /// Gets a user control for manual movement of the axis
        /// </summary>
        /// <returns>A user control for manual movement of the axis</returns>
        UserControl GetUserControlAxis();

        /// <summary>
        /// Gets a window for editing the axis
        /// </summary>
        /// <param name="ownerWindow">The window that owns the returned window</param>
        /// <returns>A window for editing the axis</returns>
        Window GetWindowEditAxis(Window ownerWindow);

        /// <summary>
        /// Is the axis currently movable
        /// </summary>
        bool Active { get;}
    }

}
