using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.Methods;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.Methods.View;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;

namespace WELRORA.Methods.Viewmodel {
    /// <summary>
    /// The ViewModel that belongs to the <see cref="ViewForceGaugeMonitor"/>
    /// </summary>
    public class ViewModelForceGaugeMonitor : ViewModelBase, IMonitorForceGauge {
        private string _forceGaugeForce;
        /// <summary>
        /// The label is gray while idle and black while measuring.
        /// </summary>
        private bool _isMeasuring = false;
        private string _currentForceOrADCValueString;

        /// <summary>
        /// Gets or sets the Force (current) as read by the force gauge.
        /// </summary>
        public string ForceGaugeForce {
            get { return _forceGaugeForce; }
            set { if (_forceGaugeForce != value) { _forceGaugeForce = value; OnPropertyChanged("ForceGaugeForce"); } }
        } // ForceGaugeForce

        /// <summary>
        /// Gets a brush / color indicating whether the force gauge monitor
        /// is measuring.
        /// </summary>
        public Brush IsMeasuringBrush {
            get {
                // Light gray marks an idle monitor, and black marks an active measurement.
                if (!IsMeasuring) { return Brushes.LightGray; }
                else { return Brushes.Black; }
            }
        } // IsMeasuringBrush

        /// <summary>
        /// Gets or sets whether the force gauge monitor is measuring.
        /// </summary>
        public bool IsMeasuring {
            get { return _isMeasuring; }
            set {
                if (_isMeasuring != value) {
                    _isMeasuring = value;
                    OnPropertyChanged("IsMeasuring");
                    // IsMeasuringBrush is derived from this flag, so it needs its own notification
                    // for the colour to update.
                    OnPropertyChanged("IsMeasuringBrush");
                }
            }
        }
        /// <summary>
        /// Gets the sensor serial number.
        /// </summary>
        public string SensorSerialNr { get; private set; }

        /// <summary>
        /// Gets the name of the sensor.
        /// </summary>
        public string SensorName { get; private set; }

        /// <summary>
        /// Gets the serial number of the force gauge.
        /// </summary>
        public string ForceGaugeSerialNumber { get; private set; }

        /// <summary>
        /// Gets the unit of force. For example [N].
        /// </summary>
        public string UnitForce { get { return UnitForcePreset.UnitInBrackets; } }

        /// <summary>
        /// Gets the current force or ADC value. This is either in
        /// ADC or like [N] depending on user preference.
        /// </summary>
        public string CurrentForceOrADCValueString {
            get { return _currentForceOrADCValueString; }
            set { if (_currentForceOrADCValueString != value) { _currentForceOrADCValueString = value; OnPropertyChanged("CurrentForceOrADCValueString"); } }
        }

        /// <summary>
        /// Gets the <see cref="ISensorController"/> instance.
        /// </summary>
        public ISensorController Tester { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelForceGaugeMonitor"/> class.
        /// </summary>
        /// <param name="tester">The tester.</param>
        /// <param name="forcegaugeserialnumber">The forcegaugeserialnumber.</param>
        public ViewModelForceGaugeMonitor(ITester tester, string forcegaugeserialnumber) {
            // The sensor values are captured once, at construction. They are null when there is no
            // active assembly or no sensor. The name here is read from the assembly's Sensor.
            SensorSerialNr = tester.CurrentlyActiveSensorAssembly?.GetSensorSerialNumber();
            SensorName = tester.CurrentlyActiveSensorAssembly?.Sensor?.Name;
            ForceGaugeSerialNumber = forcegaugeserialnumber;
            // There is no subscription to Tester. CurrentForceOrADCValueString and ForceGaugeForce
            // change only when a caller sets them.
            Tester = tester;
        } // ViewModelForceGaugeMonitor

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        public override void InitCommands() { }
    } // ViewModelForceGaugeMonitor
}
