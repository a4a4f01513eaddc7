/*
 * Holds the live status of one sensor for data binding: its error state, EEPROM state, temperature
 * and two opto flags. Each setter stores the value and raises a change notification only when the
 * new value differs from the stored one. IsEnabled is derived from the error state rather than
 * stored.
 */
using WELRORA.MeasurementUnitInterface;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits {
	public class SensorStateClass : SimpleINotifyPropertyChangedImplementation {
		public bool IsEnabled {
			// Computed on each read, so it is true only while the error state is exactly NoError.
			get { return SensorState == SensorState.NoError; }
		}

		SensorState _sensorState;

		public SensorState SensorState {
			get { return _sensorState; }
			set {
				if (_sensorState != value) {
					_sensorState = value;
					OnPropertyChanged("SensorState");
				}
			}
		}

		MuEepromState _muEepromState;

		public MuEepromState MuEepromState {
			get { return _muEepromState; }
			set {
				if (_muEepromState != value) {
					_muEepromState = value;
					OnPropertyChanged("MuEepromState");
				}
			}
		}

		double _temperature;

		public double Temperature {
			get { return _temperature; }
			set {
				// The comparison is exact, so any change in temperature, however small, raises a
				// notification.
				if (_temperature != value) {
					_temperature = value;
					OnPropertyChanged("Temperature");
				}
			}
		}

		bool _p_AxisHomingOpto;

		public bool P_AxisHomingOpto {
			get { return _p_AxisHomingOpto; }
			set {
				if (_p_AxisHomingOpto != value) {
					_p_AxisHomingOpto = value;
					OnPropertyChanged("P_AxisHomingOpto");
				}
			}
		}

		bool _headPositionOpto;

		public bool HeadPositionOpto {
			get { return _headPositionOpto; }
			set {
				if (_headPositionOpto != value) {
					_headPositionOpto = value;
					OnPropertyChanged("HeadPositionOpto");
				}
			}
		}

		public SensorStateClass() {
			// Sets the EEPROM state explicitly on construction; the error state keeps its field
			// default until first assigned.
			MuEepromState = MuEepromState.NoError;
		}
	}
}
