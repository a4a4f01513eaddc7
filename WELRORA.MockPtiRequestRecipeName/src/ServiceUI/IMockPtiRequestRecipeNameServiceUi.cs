using WELRORA.SigmaInterfaces;

namespace WELRORA.MockPtiRequestRecipeName.ServiceUI
{
    /// <summary>
    /// The simulated PTI recipe-name request: the machine parameters take it as their method-name
    /// lookup.
    /// </summary>
    public interface IMockPtiRequestRecipeNameServiceUi : ILookupMethodNameService
    {
    }
}
