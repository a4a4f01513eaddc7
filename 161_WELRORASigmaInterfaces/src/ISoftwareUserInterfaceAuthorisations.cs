namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The per user-group rights on parts of the user interface, handed to components through
    /// <see cref="ICanSetSoftwareUserInterfaceAuthorisations"/>.
    /// </summary>
    public interface ISoftwareUserInterfaceAuthorisations
    {
    }
}
