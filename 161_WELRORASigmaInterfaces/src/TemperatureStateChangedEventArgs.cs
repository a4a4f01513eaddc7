using System;

namespace WELRORA.SigmaInterfaces {
    /// <summary>
    /// Description of a change in the measured temperature.
    /// </summary>
    public class TemperatureAndState {
        /// <summary>
        /// The measured temperature.
        /// </summary>
        public readonly double Temperature;
        /// <summary>
        /// Whether the temperature is OK or not.
        /// </summary>
        public readonly TemperatureState TemperatureState;

        /// <summary>
        /// Cereates a ew instance of <see cref="TemperatureAndState"/>.
        /// </summary>
        /// <param name="temperature">The measured temperature.</param>
        /// <param name="temperatureState"> Whether the temperature is OK or not.</param>
        public TemperatureAndState(double temperature, TemperatureState temperatureState) {
            Temperature = temperature;
            TemperatureState = temperatureState;
        }

        /// <summary>
        /// Returns a string that represents this <see cref="TemperatureAndState"/>.
        /// </summary>
        /// <returns>A string representation of this <see cref="TemperatureAndState"/>.</returns>
        public override string ToString() {
            // Uses the current culture, so on a machine with a comma decimal separator the output
            // is ambiguous. For example, 21.5 and OK can give "21,5,OK".
            return string.Format("{0},{1}", Temperature, TemperatureState);
        }
    }

    /// <summary>
    /// Args for the temperature state changed event of the <see cref="ITemperatureMonitor"/>.
    /// </summary>
    public class TemperatureStateChangedEventArgs : EventArgs {
        /// <summary>
        /// Reference to the monitored operation.
        /// </summary>
        public readonly string Monitoree;
        /// <summary>
        /// The current temperature.
        /// </summary>
        public readonly TemperatureAndState TemperatureAndState;

        /// <summary>
        /// Creates an instance of <see cref="TemperatureStateChangedEventArgs"/>.
        /// </summary>
        /// <param name="monitoree">The monitored operation.</param>
        /// <param name="temperatureAndState">Temperature and temperature state.</param>
        public TemperatureStateChangedEventArgs(string monitoree, TemperatureAndState temperatureAndState) {
            Monitoree = monitoree;
            TemperatureAndState = temperatureAndState;
        }
    }
}
