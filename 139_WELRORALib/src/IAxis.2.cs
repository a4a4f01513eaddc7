/*
 * Declares the contracts the library uses for machine axes. IAxis carries what every axis offers:
 * a name, a speed given as a string, WPF views for showing and editing it, an Active flag, a
 * ProgressChanged event and Home. IAxisLinear and IAxisRotational extend it with a position read,
 * absolute moves with or without a velocity, and the bounds of the work area. The file also
 * declares a hook that builds an editor control for MU info, and the ranking of operator levels.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel; //for enabling ProgressChangedEventHandler

namespace WELRORA.Lib
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IAxis
    {
        string Name { get; }
        string MaxSpeed { get; }
        UserControl GetUserControlAxis();
        Window GetWindowEditAxis(Window ownerWindow);

		//! Raises the event if the posibility to automate these axis
		/// is available. During heating, this will never be possible.
		//!
		/// Remark The 'isAcive' ?
        bool Active { get; }

        event ProgressChangedEventHandler ProgressChanged;

		//! Homing this axis
        void Home();
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IAxisLinear : IAxis
    {
        double PositionLinear { get; }
        void SetAbsPositionLinear(double newPos);
        void SetAbsPositionLinear(double newPos, double velocity);
        double LinearWorkAreaMax { get; }
        double LinearWorkAreaMin { get; }

        void GetSpeedParameters(out int stepsPerSec, out int timerDividerMinusOne);

        int ConvertPositionToStepsClipped(double pos);
        int PositionInSteps { get; }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IAxisRotational : IAxis
    {
        double PositionRotational { get; }
        void SetAbsPositionRotational(double newPos);
        void SetAbsPositionRotational(double newPos, double velocity);
        double RotationalWorkAreaMax { get; }
        double RotationalWorkAreaMin { get; }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IBaseMUInfo
    {
        UserControl GetUserControlEditMUInfo(IToolHolder toolHolder, Window ownerWindow, MachineParameters machineParameters);
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public enum EnOperatorLevel
    {
        /// <summary>
        /// No member has an explicit value, so they are numbered 0 to 3 in declaration order and
        /// None is the default of a new field.
        /// </summary>
        None,
        Operator,
        SuperVisor,
        WelroraService,
    }
}
