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

        internal UserControlJoystickProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The same object becomes the DataContext and the field that EvaluateTexts reads, so the
        /// bindings and the texts always describe one instance.
        /// </summary>
        internal UserControlJoystickProperties(JoystickParameters joystickParameters) : this()
        {
            this.DataContext = joystickParameters;
            this.joystickParameters = joystickParameters;
        }

        private static string joystickMappingToActionString(JoystickMapping joystickMapping)
        {
            switch (joystickMapping)
            {
                case JoystickMapping.XplusLeft: return "moves stage to the right";
                case JoystickMapping.YplusDown: return "moves stage further away";
                case JoystickMapping.ZplusZoomOut: return "moves stage down";
                case JoystickMapping.PminusClockwise: return "rotates p-axis clockwise";
                case JoystickMapping.TplusClockwise: return "rotates t-axis clockwise";
                // Any other mapping value falls back to a generic text instead of throwing.
                default: return "increments position";
            }
        }

        private static string JoystickAxesToGroupBoxTitle(JoystickAxes axis)
        {
            switch (axis)
            {
                case JoystickAxes.LeftVertical: return "Move left joystick down or up";
                case JoystickAxes.LeftHorizontal: return "Move left joystick left or right";
                case JoystickAxes.RightVertical: return "Move right joystick down or up";
                case JoystickAxes.RightHorizontal: return "Move right joystick left or right";
                default: return "<?>";
            }
        }

        private static string JoystickAxesToDirectionThatCausesIncrements(JoystickAxes axis)
        {
            switch (axis)
            {
                case JoystickAxes.LeftVertical: return "Up";
                case JoystickAxes.LeftHorizontal: return "Right";
                case JoystickAxes.RightVertical: return "Up";
                case JoystickAxes.RightHorizontal: return "Right";
                default: return "<?>";
            }
        }

        private void EvaluateTexts()
        {
            JoystickAxes axis = joystickParameters.JoystickAxis;

            string direction = JoystickAxesToDirectionThatCausesIncrements(axis);
            string action = joystickMappingToActionString(joystickParameters.JoystickMapping);

            // Builds the check box caption, for example LeftVertical with YplusDown gives "Up
            // moves stage further away".
            cbUpAndRightIncrements.Content = $"{direction} {action}";

            groupbox.Header = JoystickAxesToGroupBoxTitle(axis);
        }

        /// <summary>
        /// Also fires when the binding sets the first selection, so the texts are filled in at load
        /// and not only on user changes.
        /// </summary>
        private void cbJoystickMapping_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                EvaluateTexts();
            }
            catch (Exception ex)
            {
                // Errors are logged instead of thrown, so a failure in a UI event handler cannot
                // take down the dialog.
                Utils.HandleException(ex);
            }
        }
    }
}
