using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WELRORA.TesterInterface;

namespace WELRORA.EasyJoysticks
{
    /// <summary>
    /// A joystick drawn as its six buttons. Pressing a button raises BtnPressed with Pressed set,
    /// letting it go raises it again with Pressed cleared, as the tester reports its real joysticks.
    /// </summary>
    public abstract class Joystick : UserControl
    {
        public event EventHandler<BtnPressedEventArgs> BtnPressed;

        protected Joystick(params JoystickButtons[] buttons)
        {
            var grid = new UniformGrid { Columns = 2 };
            foreach (JoystickButtons btn in buttons)
            {
                var button = new Button { Content = btn.ToString(), Margin = new System.Windows.Thickness(2), MinWidth = 60 };
                button.PreviewMouseLeftButtonDown += (s, e) => BtnPressed?.Invoke(this, new BtnPressedEventArgs(btn, true));
                button.PreviewMouseLeftButtonUp += (s, e) => BtnPressed?.Invoke(this, new BtnPressedEventArgs(btn, false));
                grid.Children.Add(button);
            }
            Content = grid;
        }
    }

    /// <summary>
    /// The left joystick: buttons on bits 0 to 5.
    /// </summary>
    public class LeftJoystick : Joystick
    {
        public LeftJoystick()
            : base(JoystickButtons.Grade_1, JoystickButtons.Grade_2, JoystickButtons.LowerLimit,
                   JoystickButtons.Grade_3, JoystickButtons.Park, JoystickButtons.Grading)
        {
        }
    }

    /// <summary>
    /// The right joystick: buttons on bits 8 to 13.
    /// </summary>
    public class RightJoystick : Joystick
    {
        public RightJoystick()
            : base(JoystickButtons.DoTest, JoystickButtons.SpecialFunction, JoystickButtons.ApplyVacuum,
                   JoystickButtons.Delete, JoystickButtons.Null, JoystickButtons.NewSample)
        {
        }
    }
}
