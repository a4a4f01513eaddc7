/*
 * Holds the weight set, setpoint, comparison value and factor for a calibration method, and lets
 * the user enter them in a modal setpoint dialog. Prepare sets these fields directly.
 * GetSetPointValue instead shows the dialog through the tester's WrapAroundEnabledJoyStick call
 * and keeps the result only when it holds a setpoint. GetComparerAndWeighset reads the stored
 * values back. SetParentWindow must come before GetSetPointValue, or no dialog is shown.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.BaseCalibrationSetpointDialog.View;
using WELRORA.SharedClasses.BaseCalibrationSetpointDialog.ViewModel;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseCalibrationMethod : BaseMethod, IMethod, IMethodRequiringBondTester
    {
        protected Window _parentwindow = null;
        protected string _weighset = null;
        protected double _setpoint;
        /// <summary>
        /// Always assigned together with _setpoint, so it mirrors the current setpoint.
        /// </summary>
        protected double _comparer;
        protected double _factor = 1.0;

        public override bool? ComparisonInputIsForce => false;

        public BaseCalibrationMethod()
        {
            VerifyTestResultDefinitions();
        }

        public void SetParentWindow(Window parent)
        {
            _parentwindow = parent;
        }

        public void ClearParentWindow()
        {
            _parentwindow = null;
        }

        public void Prepare(string weightset, double setpoint, double factor)
        {
            _weighset = weightset;
            _setpoint = setpoint;
            // The comparison value starts equal to the setpoint.
            _comparer = setpoint;
            _factor = factor;
        }

        public virtual void GetSetPointValue(ITester tester, out double? setpointvalue, out double factor, out string weightset)
        {
            weightset = _weighset;
            // A null setpoint tells the caller that no new value was entered.
            setpointvalue = null;
            factor = _factor;

            // Without a parent window or tester, the caller gets the stored weight set and factor
            // with a null setpoint.
            if (_parentwindow == null || tester == null)
                return;

            ViewModelSetpointDialog vm = new ViewModelSetpointDialog();

            Action uiAction = new Action(() =>
            {
                try
                {
                    ViewSetPointDialog viewsetupdialog = new ViewSetPointDialog() { DataContext = vm, Owner = _parentwindow };
                    viewsetupdialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    // A failure to show the dialog is handled here, so the method goes on and
                    // reads whatever vm holds.
                    Utils.HandleException(ex, false);
                }
            });

            Dispatcher dispatch = _parentwindow.Dispatcher;
            // Dispatcher.Invoke is synchronous and ShowDialog blocks until the dialog closes, so
            // vm holds the user's input by the next step.
            tester.WrapAroundEnabledJoyStick(() => { dispatch.Invoke(DispatcherPriority.Background, uiAction); });

            // The out values are overwritten even when the setpoint is null, but the fields change
            // only when it has a value.
            vm.GetSetPoint(out setpointvalue, out factor, out weightset);
            if (setpointvalue.HasValue)
            {
                _weighset = weightset;
                _factor = factor;
                _setpoint = setpointvalue.Value;
                _comparer = _setpoint;
            }
        }

        public void GetComparerAndWeighset(out double comparer,out string weighset, out double factor)
        {
            factor = _factor;
            comparer = _comparer;
            weighset = _weighset;
        }

        public override bool IsSensorAssemblySuitable(ISensorAssembly sensorAssembly)
        {
            if (!IsSensorSuitable(sensorAssembly.Sensor))
                return false;
            return true;
        }

        private static readonly TestResultType[] allowedresulttypes = new TestResultType[]
        {
            TestResultType.ADCAvgTempValue,
            TestResultType.ADCAvgValue,
            TestResultType.ForceAvgValue,
        };

        /// <summary>
        /// Runs from the constructor: it checks both ADC average types, enables averaged
        /// measurement, and limits results to allowedresulttypes.
        /// </summary>
        public override void VerifyTestResultDefinitions()
        {
            CheckTestResultType(true, TestResultType.ADCAvgValue);
            CheckTestResultType(true, TestResultType.ADCAvgTempValue);

            EnableAverageMeasurement = true;

            Verify(allowedresulttypes);
        }
    }
}
