/*
 * Takes a report of five head-rotation reference values, logs it, and replaces the MU's
 * ReferenceSegments collection with one MuReferenceSegment per value. The replacement is not done
 * inline: it is wrapped in a delegate and handed to WpfControlExtensions.QueueInvoke. The regions
 * that follow name MU commands by code but hold no members.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using ErrorEventArgs = WELRORA.CondorSigma.ErrorEventArgs;

#endregion

namespace WELRORA.CondorSigmaMeasurementUnits
{
    //------------------------------------------------------------------
	/// <summary>
	/// Control-class for all MU-Commands
	/// </summary>
	///
	/// <remarks>
	/// For further information, refer to 
    ///     MW000419_Kommando_Tabelle_MU_Varianten_VG655
	///     1.9
    ///     2018-01-08
    ///     Firmware Version 4.0 for Rev.Komp. 2 and External Axis
    /// </remarks>
	public sealed partial class MU
	{
        #region Events

        /// <summary>
        /// Receives five reference values as unsigned 16-bit numbers, each 0 to 65535. Their
        /// position decides their place in ReferenceSegments: dis0 becomes index 0 and dis4 becomes
        /// index 4.
        /// </summary>
        private void HandleMUEventHeadRotationReferencePositions(ushort dis0, ushort dis1, ushort dis2, ushort dis3, ushort dis4)
        {
            // The log entry starts with the name from Utils45.GetNameOfCallingFunction and then
            // lists the raw values in argument order. For example, inputs 10, 20, 30, 40, 50 give
            // "<name>(10, 20, 30, 40, 50)".
            LogReceive(string.Format("{0}({1}, {2}, {3}, {4}, {5})", Utils45.GetNameOfCallingFunction(), dis0, dis1, dis2, dis3, dis4));

            // The lambda captures the five values, so it uses the values from this event whenever
            // QueueInvoke runs it. Logging has already happened before the segments change.
            WpfControlExtensions.QueueInvoke(
                () =>
                {
                    try
                    {
                        // Clearing first means a successful run leaves exactly five segments and
                        // no stale entries from an earlier event. If a later Add throws, the list
                        // keeps only the segments added before the failure.
                        this.ReferenceSegments.Clear();
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis0));
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis1));
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis2));
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis3));
                        this.ReferenceSegments.Add(new MuReferenceSegment(dis4));
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from clearing or building segments stop at this point and do
                        // not reach QueueInvoke. They go to Utils.HandleException with the flag
                        // set to false.
                        Utils.HandleException(ex, false);
                    }
                }
            );
        }

        #endregion

        #region Command 0x02/2: Initialize MU

        #endregion

        #region Command 0x10/16: Retrieve sensor special register value

        #endregion

        #region Command 0x12/18: Set sensor special register value

        #endregion

        #region Command 0x13/19: Enable Test-Pin

        #endregion

        #region Command 0x0E/14: Start Homing

        #endregion

        #region Command 0x1E/30: Set Work Area

        #endregion

        #region Command 0x20/32: Move P-Axis absolute

        #endregion

        #region Command 0x9A/154: Enable axis

        #endregion

        #region Command 0x21/33: Move P-Axis relative

        #endregion

        #region Command 0x85/133: Set Homing Sensor Type

        #endregion

        #region Command 0x22/34: Clear Error State

        #endregion

        #region Command 0x23/35: Start Bootloader

        #endregion

        #region Command 0x24/36: Open Communication Channel

        #endregion

        #region Command 0x25/37: Abort all motion

        #endregion

        #region Command 0x26/38: Clear work area

        #endregion

        #region Command 0x27/39: Retrieve Touchdown Sensor ADC
        #endregion

        #region Command 0x0A/10: Set MU Userdata
        #endregion

        #region Command 0x0F/15 : Touchdown System Check
        #endregion
        #region Command 0x04/04: Clamp Tool Command

        #endregion

        #region Command 0x28/40: Nullify Touchdown Sensor

        #endregion

        #region Command 0x29/41: Set touchdown detection limit
        #endregion

        #region Command 0x2A/42: Set ToolProtect Upper Limit

        #endregion

        #region Command 0x2B/43: Send TD Cal Info
        #endregion

        #region Command 0x2C/44: Enable TD detection

        #endregion
        #region Command 0x9D: Set the I2t maximum average current of the shear axis motor
        #endregion

        #region Command 0x31/49: Get test pin-status
        #endregion

        #region Command 0x37/55: Set brightness

        #endregion

        #region Command 0x38/56: Enable light channel

        #endregion

        #region Command 0x39/57: Set touchdown functionality test pin value

        #endregion
    }
}
