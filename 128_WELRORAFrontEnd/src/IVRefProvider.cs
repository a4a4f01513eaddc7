namespace WELRORA.FrontEnd
{
    /// <summary>
    /// Gives the reference voltage (V) of a front end; the EEPROM editor shows its voltages as
    /// fractions of it.
    /// </summary>
    public interface IVRefProvider
    {
        double VRef { get; }
    }
}
