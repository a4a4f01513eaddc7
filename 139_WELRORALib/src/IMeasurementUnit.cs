/*
 * Extends the base measurement unit with what a controllable unit needs: error and tool-change
 * events, homing, power-down, its sensor list, a connection flag, lighting and touchdown
 * preparation.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface IMeasurementUnit : IBaseMeasurementUnit
    {
        #region Events

        event EventHandler<NewErrorMsgEventArgs> NewErrorMsg;
        event EventHandler<ToolChangedEventArgs> ToolChanged;

        #endregion Events

        #region Methods

        /// <summary>
        /// Besides the bool result, reports three out flags that govern where and how homing may
        /// run.
        /// </summary>
        bool MustBeHomed(out bool homingAllowedAtAnyPosition, out bool disableToolProtectionWhileHoming, out bool nullAdAfterHoming);
        bool Home();
        void PowerDown();

        List<SensorInfo> Sensors
        {
            get;
        }

        bool ItemIsConnected
        {
            get;
            set;
        }

        void SetLight(double lightPercentage);
        void PrepareTouchdown();
        #endregion Methods
    }
}
