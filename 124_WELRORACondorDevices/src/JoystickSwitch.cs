/*
 * Debounces a boolean joystick input: each sample written to Switch passes through a two-stage
 * filter, and Switch changes and raises PropertyChanged only once the same new value arrives twice
 * in a row.
 */
using System.ComponentModel;

namespace WELRORA.CondorDevices
{
	public sealed class JoystickSwitch : INotifyPropertyChanged
	{
		private bool _switch;

		private bool _filteredSwitch0;

		private bool _filteredSwitch1;

		public event PropertyChangedEventHandler PropertyChanged;

		[System.Xml.Serialization.XmlIgnore]
		public bool Switch
		{
			get
			{
				return _switch;
			}
			set
			{
				FilteredSwitch = value;
				if (_switch != FilteredSwitch)
				{
					_switch = value;
					OnPropertyChanged("Switch");
				}
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		private bool FilteredSwitch
		{
			get
			{
				return _filteredSwitch1;
			}
			set
			{
				// A differing sample is first held in _filteredSwitch0; only a second consecutive
				// equal sample reaches _filteredSwitch1, so samples true, true flip false to true.
				if (_filteredSwitch1 != value)
				{
					if (_filteredSwitch0 != value)
					{
						_filteredSwitch0 = value;
					}
					else
					{
						_filteredSwitch1 = value;
					}
				}
				else
				{
					// A sample matching the output resets the pending stage, so a single glitch is
					// dropped.
					_filteredSwitch0 = value;
				}
			}
		}

		private void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
			if (propertyChangedEventHandler != null)
			{
				propertyChangedEventHandler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
