/*
 * Modal dialog that asks for the comparison value of a new sample, either as a weight or as a
 * force. It hands the result back through the static fields ValueOk, ComparisonValue and
 * CurrentWeightset rather than through instance state. The fields start from the latest sample's
 * comparison value, or from the sensor assembly's force range when there is no sample, and the
 * grid binds to them. The weight OK path converts mass back to force, while the force OK button
 * and the tester's DoTest button store the force unchanged. Tester buttons are hooked only while
 * the window is loaded.
 */
using System;
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.SPCExportFormatter;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.TesterInterface;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO.Ports;
using System.Timers;
using System.Reflection;
using System.Data.SqlClient;

namespace WELRORA.CondorSigma
{
    public partial class WindowNewSampleGRR : Window
    {
        bool _measurementwarning = false;
        /// <summary>
        /// Static, so the caller reads it after the dialog closes; it becomes true only on a
        /// confirm path, and the full constructor resets it to false so a result from an earlier
        /// dialog is not seen.
        /// </summary>
        public static bool ValueOk = false;
        /// <summary>
        /// Holds a force in both confirm paths, because a weight entry is converted before it is
        /// stored here.
        /// </summary>
        public static double ComparisonValue;
        public static String CurrentWeightset;

        public WindowNewSampleGRR()
        {
            InitializeComponent();
        }

        private double _Weightvalue = 0;
        public double Weightvalue
        {
            get { return this._Weightvalue; }
            set { this._Weightvalue = value; }
        }

        private double _Forcevalue = 0;
        public double Forcevalue
        {
            get { return this._Forcevalue; }
            set { this._Forcevalue = value; }
        }

        private string _Weightset = "";
        public string Weightset
        {
            get { return this._Weightset; }
            set { this._Weightset = value; }
        }

        public WindowNewSampleGRR(Window owner, IMethod method, ITester tester, SAMP_Samples latestsample, ISensorAssembly sensorassembly, bool measurementwarning)
            : this()
        {
            this.Owner = owner;
            this._measurementwarning = measurementwarning;
            ValueOk = false;
            textWeightUnit.Text = UnitMassPreset.Unit;
            textForceUnit.Text = UnitForcePreset.Unit;
            this.Weightvalue = 0;
            this.Forcevalue = 0;

            if (latestsample != null)
            {
                // Weightvalue is the stored force divided by the newtons-per-kilogram-force
                // factor, and buttonWeightOk_Click multiplies by the same factor. Confirming an
                // unedited weight therefore gives back the same comparison value, e.g. 50 / f * f
                // = 50, up to rounding.
                this.Weightvalue = latestsample.SAMP_ComparisonValue / SiUnitsBase.NewtonPerKilogramForce;
                this.Forcevalue = latestsample.SAMP_ComparisonValue;
            }
            else
            {
                CalculateFromForcetoMassToUserPreference conv = new CalculateFromForcetoMassToUserPreference();
                this.Forcevalue = sensorassembly.GetForceRange();
                this.Weightvalue = (double)conv.Convert(Forcevalue, typeof(double), null, UnitMassPreset.Culture);
            }
            // Binding happens after both values are set, because these properties raise no change
            // notification and later assignments in code would not reach the view.
            this.gridNewSample.DataContext = this;
            this.imageMethod.Source = method.PictogramForLightBackground;
            // Subscribing on Loaded and removing on Unloaded keeps the tester's event from
            // referencing a closed window. The tester must implement
            // ITesterSupportForEditingMethods, or the cast throws.
            this.Loaded += (s, e) =>
            {
                if ((tester != null))
                {
                    ((ITesterSupportForEditingMethods)tester).BtnPressed += tester_BtnPressed;
                }
            };

            this.Unloaded += (s, e) =>
            {
                if ((tester != null))
                {
                    ((ITesterSupportForEditingMethods)tester).BtnPressed -= tester_BtnPressed;
                }
            };
        }

        private void buttonWeightOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, MethodInfo.GetCurrentMethod().Name);
            ValueOk = true;
            ComparisonValue = Weightvalue * SiUnitsBase.NewtonPerKilogramForce;
            CurrentWeightset = this.Weightset;
            Close();
        }

        void ConfirmNewSample()
        {
            ValueOk = true;
            // Uses Forcevalue as entered; the force OK button and the tester's DoTest button both
            // come through here.
            ComparisonValue = Forcevalue;
            CurrentWeightset = this.Weightset;
            Close();
        }
        private void buttonWeightCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, MethodInfo.GetCurrentMethod().Name);

            // With the warning flag set, the window closes only on Yes. In every cancel branch
            // ValueOk stays false, so the caller sees a cancel.
            if (this._measurementwarning == true)
            {
                if (Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.Are_you_sure_you_wish_to_cancel_creating_a_new_sample_etc, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                   this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }
        private void buttonForceOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, MethodInfo.GetCurrentMethod().Name);
            ConfirmNewSample();
        }

        private void tester_BtnPressed(object sender, BtnPressedEventArgs e)
        {
            Utils.OperatorLogSend(string.Format("{0}.{1}('{2}')", GetType().Name, Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name), e.Btn));

            JoystickButtons btn = e.Btn;
            // Only the button is captured here, and the work runs later through QueueInvoke. The
            // try/catch routes any failure to Utils.HandleException, and buttons other than DoTest
            // and Delete are only logged.
            Action a = () =>
            {
                try
                {
                    if (btn == JoystickButtons.DoTest)
                        ConfirmNewSample();
                    else if (btn == JoystickButtons.Delete)
                        Close();
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };
            this.QueueInvoke(a);
        }
    }

}
