using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Interface control a ADC
    /// Analog Digital converter
    /// </summary>
    public interface IADC
    {
        /// <summary>
        /// Settable as well as readable, so callers can write a value into the converter, not only
        /// sample it.
        /// </summary>
        double CurrentValue { get; set; }

        /// <summary>
        /// Clear the filter history
        /// If the airpressure is set to a postion it will filter this value until the history is empty.
        /// With this method you can clear the history.
        /// </summary>
        void ClearFilterHistory();

        /// <summary>
        /// Lowercase name kept as is; renaming it breaks every implementer of this interface.
        /// </summary>
        UIElement getUiElementManualControl(ISensorController sensorController);
    }
}
