using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public partial interface ITweezer
    {
        /// <summary>
        /// The tweezer's manual control (open, close, calibrate the tips) as the tester's screens
        /// show it; service functions depend on <paramref name="level"/>.
        /// </summary>
        UIElement GetUIElementControlManuallyTweezer(TweezerServiceLevel level, bool calibrateTipsOnly, bool hideServiceFunctions, IUserRightsEvaluator userRightsEvaluator);
    }
}
