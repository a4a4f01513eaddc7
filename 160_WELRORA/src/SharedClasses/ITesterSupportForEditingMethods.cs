using System;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.Methods;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// What a method editor may use of the tester while a method is edited or tried out: joystick
    /// buttons and the tweezer.
    /// </summary>
    public partial interface ITesterSupportForEditingMethods
    {
        event EventHandler<BtnPressedEventArgs> BtnPressed;
        IJoystickButtonFunctionalityHandler GetJoystickButtonFuctionalityHandler();
        void AddBaseJoystickCommandsForTester();
        void ToggleTweezer(PinchParameters pinchParameters);
        UIElement GetUIElementForControllingTweezer();
        double TweezerDefaultOpeningDistance { get; }
    }
}
