/*
 * Holds the live state of the tester as boolean flags, so a bound user interface can follow
 * initializing, positioning, homing, testing, sensor selection and error states. Each notifying
 * setter raises PropertyChanged with its own name only when the value actually changes. A new
 * instance starts out requiring both initialization and homing. No setter changes any other flag,
 * so callers must keep related flags consistent themselves.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WELRORA.Lib {
	[ComVisible(true)]
	public class TesterStateStruct : INotifyPropertyChanged {
		private bool _initializing;
		private bool _positioningX;
		private bool _positioningY;
		private bool _positioningZ;
		private bool _positioningP;
		private bool _positioningT;
		private bool _homing;
		private bool _testing;
		private bool _joysticksEnabled;
		private bool _selectingSensor;
		private bool _mustBeHomed;
		private bool _mustBeInitialized;
		private bool _toolProtectionError;
		private bool _communicationError;
		private bool _error;

		/// <summary>
		/// The backing fields start false, so these assignments do change them. No handler can be
		/// attached yet, so the events reach no one.
		/// </summary>
		public TesterStateStruct() {
			MustBeHomed = true;
			MustBeInitialized = true;
		}

		public bool Initializing {
			get {
				return _initializing;
			}
			// Comparing first means that assigning the current value raises no event; every
			// notifying setter below follows the same rule.
			set {
				if (_initializing != value) {
					_initializing = value;
					OnPropertyChanged("Initializing");
				}
			}
		}

		/// <summary>
		/// There is one positioning flag per axis (X, Y, Z, P and T), each set independently.
		/// </summary>
		public bool PositioningX {
			get {
				return _positioningX;
			}
			set {
				if (_positioningX != value) {
					_positioningX = value;
					OnPropertyChanged("PositioningX");
				}
			}
		}

		public bool PositioningY {
			get {
				return _positioningY;
			}
			set {
				if (_positioningY != value) {
					_positioningY = value;
					OnPropertyChanged("PositioningY");
				}
			}
		}

		public bool PositioningZ {
			get {
				return _positioningZ;
			}
			set {
				if (_positioningZ != value) {
					_positioningZ = value;
					OnPropertyChanged("PositioningZ");
				}
			}
		}

		public bool PositioningP {
			get {
				return _positioningP;
			}
			set {
				if (_positioningP != value) {
					_positioningP = value;
					OnPropertyChanged("PositioningP");
				}
			}
		}

		public bool PositioningT {
			get {
				return _positioningT;
			}
			set {
				if (_positioningT != value) {
					_positioningT = value;
					OnPropertyChanged("PositioningT");
				}
			}
		}

		public bool Homing {
			get {
				return _homing;
			}
			set {
				if (_homing != value) {
					_homing = value;
					OnPropertyChanged("Homing");
				}
			}
		}

		public bool Testing {
			get {
				return _testing;
			}
			set {
				if (_testing != value) {
					_testing = value;
					OnPropertyChanged("Testing");
				}
			}
		}

		/// <summary>
		/// Auto-property with no change notification, so bindings on it do not refresh when it
		/// changes.
		/// </summary>
		public bool JoysticksEnabledBeforeToolProtectionError { get; set; }
		public bool JoysticksEnabled {
			get {
				return _joysticksEnabled;
			}
			set {
				if (_joysticksEnabled != value) {
					_joysticksEnabled = value;
					OnPropertyChanged("JoysticksEnabled");
				}
			}
		}

		public bool SelectingSensor {
			get {
				return _selectingSensor;
			}
			set {
				if (_selectingSensor != value) {
					_selectingSensor = value;
					OnPropertyChanged("SelectingSensor");
				}
			}
		}

		public bool MustBeHomed {
			get {
				return _mustBeHomed;
			}
			set {
				if (_mustBeHomed != value) {
					_mustBeHomed = value;
					OnPropertyChanged("MustBeHomed");
				}
			}
		}

		public bool MustBeInitialized {
			get {
				return _mustBeInitialized;
			}
			set {
				if (_mustBeInitialized != value) {
					_mustBeInitialized = value;
					OnPropertyChanged("MustBeInitialized");
				}
			}
		}

		public bool ToolProtectionError {
			get {
				return _toolProtectionError;
			}
			set {
				if (_toolProtectionError != value) {
					_toolProtectionError = value;
					OnPropertyChanged("ToolProtectionError");
				}
			}
		}

		public bool CommunicationError {
			get {
				return _communicationError;
			}
			set {
				if (_communicationError != value) {
					_communicationError = value;
					OnPropertyChanged("CommunicationError");
				}
			}
		}

		/// <summary>
		/// Independent of ToolProtectionError and CommunicationError; setting either of those
		/// leaves this flag unchanged.
		/// </summary>
		public bool Error {
			get {
				return _error;
			}
			set {
				if (_error != value) {
					_error = value;
					OnPropertyChanged("Error");
				}
			}
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Each name passed here must match its property name exactly, because bindings look up the
		/// changed property by that string. Copying the delegate to a local first avoids invoking
		/// null if the last handler unsubscribes meanwhile.
		/// </summary>
		protected virtual void OnPropertyChanged(string name) {
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion
	}
}
