namespace WELRORA.NuGet.Gpio
{
    /// <summary>
    /// The general-purpose outputs of a device (for example a camera), by pin number.
    /// </summary>
    public interface IGpioHandler
    {
        void SetOutput(int pin, bool value);
        bool GetOutput(int pin);
    }
}
