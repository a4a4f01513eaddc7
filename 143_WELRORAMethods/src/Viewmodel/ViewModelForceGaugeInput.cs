using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.Methods;
using WELRORA.Methods.Services;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.Measurements;
using WELRORA.Methods.View;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;

namespace WELRORA.Methods.Viewmodel {
    /// <summary>
    /// The ViewModel that belongs to the <see cref="ViewForceGageInput"/>
    /// </summary>
    public class ViewModelForceGaugeInput : ViewModelBase {
        private readonly FormatterForceToUserPreference formatterForce = new FormatterForceToUserPreference();
        private readonly FormatterADCToUserPreference formatterADC = new FormatterADCToUserPreference();
        private readonly ITester _tester;
        private readonly MeasurementForce _measurement;
        /// <summary>
        /// These three fields are static, so readings and the certificate number outlive this
        /// instance. A new dialog opens prefilled with the previous entries, and GetForceGaugeInput
        /// can average values entered in an earlier dialog.
        /// </summary>
        private static double? _firstForceGaugeInputValue = null;
        private static double? _secondForceGaugeInputValue = null;
        private static string _gaugeCertificateNr = null;
        /// <summary>
        /// This field is per instance, so every new dialog starts in first-input mode even though
        /// the readings above are kept.
        /// </summary>
        private bool _firstGaugeInputMode = true;
        private string _currentForceOrADCValueString;
        private string _sensorName;
        private string _sensorSerialNr;
        private bool _confirmed = false;
        private bool _measurementNotBusy = true;

        /// <summary>
        /// Gets the calibration method.
        /// </summary>
        public MethodForceGaugeCalibration CalibrationMethod { get; set; }

        /// <summary>
        /// Gets or sets the sensor controller that supplies the current force values.
        /// </summary>
        public ISensorController Tester { get; set; }

        /// <summary>
        /// Gets or sets the first force gauge input value.
        /// This value is filled in by the operator
        /// by entering a value in the first force gauge input.
        /// </summary>
        public double? FirstForceGaugeInputValue {
            get { return _firstForceGaugeInputValue; }
            set {
                if (_firstForceGaugeInputValue != value) {
                    _firstForceGaugeInputValue = value;
                    OnPropertyChanged("FirstForceGaugeInputValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the second force gauge input value.
        /// This value is filled in by the operator
        /// by entering a value in the second force gauge input.
        /// </summary>
        public double? SecondForceGaugeInputValue {
            get { return _secondForceGaugeInputValue; }
            set {
                if (_secondForceGaugeInputValue != value) {
                    _secondForceGaugeInputValue = value;
                    OnPropertyChanged("SecondForceGaugeInputValue");
                }
            }
        } // SecondForceGaugeInputValue


        /// <summary>
        /// Returns information about which unit to use for the force converter
        /// from <see cref="UnitForcePreset"/>.
        /// </summary>
        public string UnitForce { get { return UnitForcePreset.UnitInBrackets; } }

        /// <summary>
        /// Gets or sets the first force gauge value in a user preferred unit.
        /// For example user preference is [N], then this returns a string
        /// that is formatted in [N].
        /// </summary>
        public string FirstForceGaugeInputValueString {
            get {
                // Returns null when there is no reading, so the TextBox shows empty. Otherwise the
                // value is formatted in the user's force unit and culture.
                if (FirstForceGaugeInputValue.HasValue) { return formatterForce.Convert(FirstForceGaugeInputValue, typeof(string), null, UnitForcePreset.Culture).ToString(); }
                else { return null; }
            }
            set {
                // Null clears the reading. Any other text is parsed with the same unit and
                // culture, and the result is unboxed to double.
                if( value == null) { FirstForceGaugeInputValue = null;  return; }
                FirstForceGaugeInputValue = (double)formatterForce.ConvertBack(value, typeof(double), null, UnitForcePreset.Culture);
            }
        }

        /// <summary>
        /// Gets or sets the second force gauge value in a user preferred unit.
        /// For example user preference is [N], then this returns a string
        /// that is formatted in [N].
        /// </summary>
        public string SecondForceGaugeInputValueString {
            get {
                if (SecondForceGaugeInputValue.HasValue) { return formatterForce.Convert(SecondForceGaugeInputValue, typeof(string), null, UnitForcePreset.Culture).ToString(); }
                else { return null; }
            }
            set {
                if (value == null) { SecondForceGaugeInputValue = null; return; }
                SecondForceGaugeInputValue = (double)formatterForce.ConvertBack(value, typeof(double), null, UnitForcePreset.Culture);
            }
        }

        /// <summary>
        /// Gets or sets whether the view is in the first force gauge input mode.
        /// After entering the first value, this becomes false and the second
        /// force gauge input will be visible.
        /// </summary>
        public bool FirstGaugeInputMode {
            get { return _firstGaugeInputMode; }
            // Visibility, focus and SecondGaugeInputMode are all derived from this flag and have
            // no notifications of their own, so each must be raised here.
            set { if (_firstGaugeInputMode != value) {
                    _firstGaugeInputMode = value;  OnPropertyChanged("FirstGaugeInputMode"); OnPropertyChanged("FirstGaugeInputVisibility"); 
                    OnPropertyChanged("SecondGaugeInputVisibility"); OnPropertyChanged("FirstGaugeInputIsFocussed"); OnPropertyChanged("SecondGaugeInputIsFocussed");
                    OnPropertyChanged("SecondGaugeInputMode");
                }
            }
        }

        /// <summary>
        /// Gets whether the Second Force gauge mode is active
        /// </summary>
        public bool SecondGaugeInputMode => !FirstGaugeInputMode;

        /// <summary>
        /// By checking GaugeCertificateNrIsFocussed it is made sure that
        /// focus is not switched to the force gauge inputs.
        /// </summary>
        /// TaskID8218
        public bool FirstGaugeInputIsFocussed => (!GaugeCertificateNrIsFocussed && FirstGaugeInputMode);

        /// <summary>
        /// By checking GaugeCertificateNrIsFocussed it is made sure that
        /// focus is not switched to the force gauge inputs.
        /// </summary>
        /// TaskID8218
        public bool SecondGaugeInputIsFocussed => (!GaugeCertificateNrIsFocussed && SecondGaugeInputMode);

        /// <summary>
        /// Gets or sets whether the measurement is not busy.
        /// </summary>
        public bool MeasurementNotBusy {
            get { return _measurementNotBusy; }
            set {
                if (_measurementNotBusy != value) {
                    _measurementNotBusy = value;
                    OnPropertyChanged("MeasurementNotBusy");
                }
            }
        }

        /// <summary>
        /// Gets whether the First Gauge Input is active.
        /// </summary>
        public Visibility FirstGaugeInputVisibility {
            get {
                // Exactly one of the two input panels is visible at a time;
                // SecondGaugeInputVisibility is the inverse of this.
                if (_firstGaugeInputMode) { return Visibility.Visible; }
                else { return Visibility.Collapsed; }
            }
        }

        /// <summary>
        /// Gets whether the Second Gauge Input is active.
        /// </summary>
        public Visibility SecondGaugeInputVisibility {
            get {
                if (_firstGaugeInputMode == false) { return Visibility.Visible; }
                else { return Visibility.Collapsed; }
            }
        }

        /// <summary>
        /// Gets or sets the gauge certificate number.
        /// </summary>
        public string GaugeCertificateNr {
            // A null certificate number keeps focus on the certificate field. Any non-null value,
            // including an empty string, lets focus move to the gauge inputs.
            get { return _gaugeCertificateNr; }
            set { if (_gaugeCertificateNr != value) { _gaugeCertificateNr = value; OnPropertyChanged("GaugeCertificateNr"); } }
        }

        /// <summary>
        /// TaskID8218
        /// </summary>
        public bool GaugeCertificateNrIsFocussed => (GaugeCertificateNr == null);

        /// <summary>
        /// Gets or sets the current force or ADC value.
        /// Depending on user preference this is either given in [ADC] or
        /// in an other unit like [N].
        /// </summary>
        public string CurrentForceOrADCValueString {
            get { return _currentForceOrADCValueString; }
            set {
                if (_currentForceOrADCValueString != value) {
                    _currentForceOrADCValueString = value;
                    OnPropertyChanged("CurrentForceOrADCValueString");
                }
            }
        }

        /// <summary>
        /// This field is necessary to cache the sensor name, because
        /// the CurrentlyActiveSensorAssembly will go to null when the
        /// window closes.
        /// </summary>
        public string SensorName {
            get { return _sensorName; }
            set {
                if (_sensorName != value) {
                    _sensorName = value;
                    OnPropertyChanged("SensorName");
                }
            }
        }
        /// <summary>
        /// This field is necessary to cache the sensor serial number, because
        /// the CurrentlyActiveSensorAssembly will go to null when the
        /// window closes.
        /// </summary>
        public string SensorSerialNr {
            get { return _sensorSerialNr; }
            set {
                if (_sensorSerialNr != value) {
                    _sensorSerialNr = value;
                    OnPropertyChanged("SensorSerialNr");
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the Confirm command has been triggered.
        /// </summary>
        public bool Confirmed {
            get { return _confirmed; }
            set {
                if (_confirmed != value) {
                    _confirmed = value;
                    OnPropertyChanged("Confirmed");
                }
            }
        }

        /// <summary>
        /// Gets the ICommand that belongs to the ok button of the
        /// first force gauge input.
        /// </summary>
        public ICommand FirstInputConfirmedCommand { get; private set; }

        /// <summary>
        /// Gets the ICommand that belongs to confirm action.
        /// </summary>
        public ICommand ConfirmationCommand { get; private set; }

        /// <summary>
        /// Gets the ICommand that cancels this view.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        public override void InitCommands() {
            // Confirmation() and Cancel() are called here only to obtain their actions. The
            // first-input command is asynchronous because it runs a measurement.
            var source = "ViewModelForceGaugeInput";
            FirstInputConfirmedCommand = new AsyncRelayCommand(ConfirmFirstInput, source + ".ConfirmFirstInput");
            ConfirmationCommand = new DelegateCommand(Confirmation(), source + ".Confirmation");
            CancelCommand = new DelegateCommand(Cancel(), source + ".Cancel");
        }



        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelForceGaugeInput"/> class.
        /// </summary>
        /// <param name="tester">The tester.</param>
        /// <param name="method">The method.</param>
        /// <param name="measurement">The measurement.</param>
        public ViewModelForceGaugeInput( ITester tester, MethodForceGaugeCalibration method, MeasurementForce measurement) {
            // Commands are created first so they exist before any binding reads them.
            InitCommands();
            CalibrationMethod = method;
            // The sensor name and serial number are null when no sensor assembly is active.
            SensorName = tester.CurrentlyActiveSensorAssembly?.Name;
            SensorSerialNr = tester.CurrentlyActiveSensorAssembly?.GetSensorSerialNumber();
            _tester = tester;
            _measurement = measurement;
            // Tester must implement INotifyPropertyChanged, otherwise the casts below throw.
            // Removing the handler before adding it keeps a single subscription for this instance.
            Tester = tester;
            ((INotifyPropertyChanged)Tester).PropertyChanged -= Tester_PropertyChanged;
            ((INotifyPropertyChanged)Tester).PropertyChanged += Tester_PropertyChanged;
        } // ViewModelForceGaugeInput

        /// <summary>
        /// Handles the PropertyChanged event of the Tester.
        /// It updates the current force gauge value.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        void Tester_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only CurrentForceCount changes refresh the display. In calibration mode the raw
            // count is shown with " [ADC]"; otherwise CurrentForce is shown with the preset unit,
            // for example "12.5 [N]".
            if (e.PropertyName == "CurrentForceCount") {
                if (Tester.CalibrationModeActive) { CurrentForceOrADCValueString = formatterADC.Convert(Tester.CurrentForceCount, typeof(string), null, UnitForcePreset.Culture).ToString() + " [ADC]"; }
                else { CurrentForceOrADCValueString = formatterForce.Convert(Tester.CurrentForce, typeof(string), null, UnitForcePreset.Culture).ToString() + " " + UnitForcePreset.UnitInBrackets; }
            }
        } // Tester_PropertyChanged

        /// <summary>
        /// Sends back the comparer and gauge certificate nr.
        /// </summary>
        /// <param name="comparer">The comparer.</param>
        /// <param name="gaugecertificatenr">The gauge certificate nr.</param>
        public void GetForceGaugeInput(out double? comparer, out string gaugecertificatenr) {
            // The result stays null unless both readings exist. For example, readings 10.0 and
            // 10.4 give (10.0 + 10.4) / 2 = 10.2.
            comparer = null;
            gaugecertificatenr = GaugeCertificateNr;
            if (FirstForceGaugeInputValue != null && SecondForceGaugeInputValue != null) { comparer = (FirstForceGaugeInputValue + SecondForceGaugeInputValue) / 2; }
        } // GetForceGaugeInput


        /// <summary>
        /// Event that closes the ForceGauge window and removes
        /// the PropertyChanged event subscription on the Tester (which is updating the CurrentForceValueString).
        /// </summary>
        /// <param name="w">The w.</param>
        private void CloseWindow( Window w) {
            // The handler is detached only once the window has actually closed; if closing is
            // cancelled, the subscription stays. It is attached before Close so that it is in
            // place when Closed fires.
            w.Closed += (s,e) => ((INotifyPropertyChanged)Tester).PropertyChanged -= Tester_PropertyChanged;
            w.Close();
        } // CloseWindow

        /// <summary>
        /// Action to confirm.
        /// </summary>
        /// <returns></returns>
        private Action<object> Confirmation() {
            return (x) => {
                    // Confirmed is set before closing so the caller sees it once the dialog
                    // returns.
                    Confirmed = true;
                // For a parameter that is not a Window, Confirmed is still set but nothing closes.
                if (x is Window w) CloseWindow(w);
            };
        } // Confirmation

        /// <summary>
        /// Action to cancel.
        /// </summary>
        /// <returns></returns>
        private Action<object> Cancel() {
            return (x) => { 
                    Confirmed = false;
                if (x is Window w) CloseWindow(w);
            };
        } // Cancel

        /// <summary>
        /// Confirms the first input. This is necessary
        /// to show the Second Gauge input and hide the First Gauge Input.
        /// </summary>
        private void ConfirmFirstInput() {
            // Without a first reading nothing happens and the first input stays shown.
            if (FirstForceGaugeInputValue.HasValue) {
                // Disables the Next button, which is bound to MeasurementNotBusy, while the
                // measurement runs.
                MeasurementNotBusy = false;
                ForceOutputService forceOutput = new ForceOutputService();
                // CalibrationMethod must be set here, because MeasurementTime is read from it to
                // set the measurement duration.
                forceOutput.TesterCalibrationMeasurements(_measurement, _tester, CalibrationMethod.MeasurementTime, null);
                // This is not reached if the measurement throws. In that case Next stays disabled
                // and the first input remains shown.
                MeasurementNotBusy = true;
                // The view switches to the second reading only after the measurement has
                // completed.
                FirstGaugeInputMode = false;
            }
        } // ConfirmFirstInput
    } // ViewModelForceGaugeInput
}
