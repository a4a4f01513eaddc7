/*
 * WPF control that shows a SigmaTek device and lets the operator switch its digital outputs on or
 * off. The two-argument constructor binds the device as DataContext and places a base control in
 * placeHolderBase. Each output button handler logs the click to the operator log, then reads the
 * pin from the button's DataContext. It writes through the device's IDigitalIOProvider interface
 * and sends any exception to HandleException.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using RoutedEventArgs = System.Windows.RoutedEventArgs;

namespace WELRORA.SigmaTek.IoExtension
{
    using SigmaTek = WELRORA.SigmaTek.Base.SigmaTekBase;

    public partial class UserControlSigmaTek
    {
        /// <summary>
        /// Device driven by the handlers; only the two-argument constructor sets it.
        /// </summary>
        private SigmaTek sigmaTek;

        /// <summary>
        /// Registered with a null default, so the evaluator stays null unless a caller or binding
        /// supplies one.
        /// </summary>
        public static readonly DependencyProperty UserRightsEvaluatorProperty =
            DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlSigmaTek), new FrameworkPropertyMetadata(null));

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return (IUserRightsEvaluator) GetValue(UserRightsEvaluatorProperty); }
            set { SetValue(UserRightsEvaluatorProperty, value); }
        }

        public UserControlSigmaTek()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so InitializeComponent creates placeHolderBase before it is filled.
        /// </summary>
        public UserControlSigmaTek(SigmaTek sigmaTek, IUserRightsEvaluator userRightsEvaluator) : this()
        {
            this.sigmaTek = sigmaTek;
            UserRightsEvaluator = userRightsEvaluator;
            DataContext = sigmaTek;

            placeHolderBase.Content = new UserControlSigmaTekBase(sigmaTek);
        }

        private void btnSetOutValueOff_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSetOutValueOff_Click");

            try
            {
                Button button = sender as Button;
                // Only a DigitalOutputProviderPin context leads to a write; any other DataContext
                // does nothing.
                DigitalOutputProviderPin digitalOutput = button.DataContext as DigitalOutputProviderPin;
                if (digitalOutput != null)
                {
                    ((IDigitalIOProvider)sigmaTek).WriteDigitalOutput(digitalOutput.Index, false);
                }
            }
            catch (System.Exception ex)
            {
                // Failures from the write are handled here instead of leaving the click handler.
                ex.HandleException();
            }
        }

        private void btnSetOutValueOn_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnSetOutValueOn_Click");

            try
            {
                Button button = sender as Button;
                // Same path as the off handler, but writes true to the pin's Index.
                DigitalOutputProviderPin digitalOutput = button.DataContext as DigitalOutputProviderPin;
                if (digitalOutput != null)
                {
                    ((IDigitalIOProvider)sigmaTek).WriteDigitalOutput(digitalOutput.Index, true);
                }
            }
            catch (System.Exception ex)
            {
                ex.HandleException();
            }
        }

        private void btnTestReconnection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnTestReconnection_Click");
        }
    }
}
