/*
 * Reports whether the connected tester can be remotely controlled and is currently in
 * online-remote mode.
 */
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.RecipeExecutionEngine.Helpers
{
    internal static class TesterOnLineRemoteHelper
    {
        internal static bool IsTesterOnlineRemote( IAutomationModelServices automationModelServices )
        {
            var tester = automationModelServices.GetTester();
            // A null tester, or one without remote control, fails the pattern match and gives
            // false.
            return (tester is IRemotelyControllableBondTester rctester && rctester.OnlineRemote);
        }
    }
}
