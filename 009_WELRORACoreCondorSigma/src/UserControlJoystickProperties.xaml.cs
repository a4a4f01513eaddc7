/*
 * Provides the edit view for one JoystickParameters object, which the constructor sets as the
 * DataContext and also keeps for building texts. When the mapping selection changes, EvaluateTexts
 * rebuilds two texts from the current values. The checkbox caption comes from the direction that
 * causes increments on the axis plus the action of the mapping. The group box header comes from
 * the axis.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlJoystickProperties.xaml
    /// </summary>
    internal partial class UserControlJoystickProperties : UserControl
    {
        private JoystickParameters joystickParameters;

        /// <summary>
        /// This constructor leaves joystickParameters null, so EvaluateTexts would throw; the
        /// selection handler catches that exception and passes it to Utils.HandleException.
        /// </summary>
        internal UserControlJoystickProperties()
        {
            InitializeComponent();
        }

        internal UserControlJoystickProperties(JoystickParameters joystickParameters) : this()
        {
            this.DataContext = joystickParameters;
            this.joystickParameters = joystickParameters;
        }

        /// <summary>
        /// Any mapping other than the five listed motion axes gets the generic "increments
        /// position" text.
        /// </summary>
        private static string joystickMappingToActionString(JoystickMapping joystickMapping)
        {
            switch (joystickMapping)
            {
                case JoystickMapping.MotionAxis_X: return "moves stage to the right";
                case JoystickMapping.MotionAxis_Y: return "moves stage further away";
                case JoystickMapping.MotionAxis_Z: return "moves stage down";
                case JoystickMapping.MotionAxis_P: return "rotates p-axis counter-clockwise";
                case JoystickMapping.MotionAxis_T: return "rotates t-axis clockwise";
                default: return "increments position";
            }
        }

        /// <summary>
        /// An axis outside the four listed ones gives "&lt;?&gt;" instead of throwing.
        /// </summary>
        private static string JoystickAxesToGroupBoxTitle(JoystickAxes axis)
        {
            switch (axis)
            {
                case JoystickAxes.LeftJoystick_DownUp: return "Move left joystick down or up";
                case JoystickAxes.LeftJoystick_LeftRight: return "Move left joystick left or right";
                case JoystickAxes.RightJoystick_DownUp: return "Move right joystick down or up";
                case JoystickAxes.RightJoystick_LeftRight: return "Move right joystick left or right";
                default: return "<?>";
            }
        }

        private static string JoystickAxesToDirectionThatCausesIncrements(JoystickAxes axis)
        {
            switch (axis)
            {
                case JoystickAxes.LeftJoystick_DownUp: return "Up";
                case JoystickAxes.LeftJoystick_LeftRight: return "Right";
                case JoystickAxes.RightJoystick_DownUp: return "Up";
                case JoystickAxes.RightJoystick_LeftRight: return "Right";
                default: return "<?>";
            }
        }

        /// <summary>
        /// Example: axis LeftJoystick_LeftRight with mapping MotionAxis_X gives the caption "Right
        /// moves stage to the right" and the header "Move left joystick left or right".
        /// </summary>
        private void EvaluateTexts()
        {
            JoystickAxes axis = joystickParameters.JoystickAxis;

            string direction = JoystickAxesToDirectionThatCausesIncrements(axis);
            string action = joystickMappingToActionString(joystickParameters.JoystickMapping);

            cbUpAndRightIncrements.Content = $"{direction} {action}";

            groupbox.Header = JoystickAxesToGroupBoxTitle(axis);
        }

        /// <summary>
        /// Exceptions from rebuilding the texts are reported and swallowed, so they do not escape
        /// this event handler.
        /// </summary>
        private void cbJoystickMapping_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                EvaluateTexts();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
