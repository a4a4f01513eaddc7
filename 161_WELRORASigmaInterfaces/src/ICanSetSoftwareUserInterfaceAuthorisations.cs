/*
 * Lets a component receive the user-interface authorisations that apply to it.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICanSetSoftwareUserInterfaceAuthorisations
    {
        void SetSoftwareUserInterfaceAuthorisations(ISoftwareUserInterfaceAuthorisations softwareAuthorisations);
    }
}
