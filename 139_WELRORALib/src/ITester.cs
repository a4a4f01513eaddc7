/*
 * Combines the simple tester operations with the collection of measurement units and methods. It
 * adds what a full tester exposes to a WPF interface: progress, error-list and unit or method
 * change events, an input device, sensor and tool loading, homing checks, a configuration view,
 * manual axis control and a user control for axis state.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface ITester : ISimpleTester, IMUsAndMethodsCollection
    {
        #region Events

        event ProgressChangedEventHandler ProgressChanged;

        event EventHandler<ErrorListChangedEventArgs> ErrorListChanged;

        event EventHandler<MuAndOrMethodsChangedEventArgs> MuAndOrMethodsChanged;

        #region Properties

        string Description { get; }

        IHumanInputDevice inputDevice { get; }

        #endregion

        #region MU

        /// <summary>
        /// adjusts the sensor and the grid height. Calls the dialogs to verify that correct tool and sensor is selected
        /// </summary>
        bool LoadSensorAndTool(Window parent, BaseMethod method, IMeasurementUnit mu);
        #endregion

        void Initialize();

        void EnterLowPowerMode();

        #region UI

        bool CheckHomingStateAxes(Window parent);

        void ViewConfig(Window parent);        

        #endregion UI

        void SetDefaultToolProtectionLimit(double force);


        /// <summary>
        /// Overload of ControlAxesManually from ISimpleTester that also takes an owner window.
        /// </summary>
        void ControlAxesManually(Window parent, bool on);

        void StartMonitorTesterThread();
        #endregion

        #region new interfaces 2012-07-30

        UserControl GetUserControlStateAxes();
        IMuInfoSaver GetMuInfoSaverInterface();

        #endregion new interfaces 2012-07-30

    }
}
