/*
 * Edit panel for the base properties of a linear axis, bound to that axis, with a user rights
 * evaluator stored as a dependency property for its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlEditBaseAxisLinearProperties.xaml
    /// </summary>
    public partial class UserControlEditBaseAxisLinearProperties : UserControl
    {
        /// <summary>
        /// Because of WPF designer.
        /// </summary>
        public UserControlEditBaseAxisLinearProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor used by this tester application.
        /// </summary>
        public UserControlEditBaseAxisLinearProperties(BaseAxisLinear axis, IUserRightsEvaluator userRightsEvaluator) : this()
        {
            // The chained designer constructor has already loaded the XAML, so the data context
            // and rights are set on existing elements.
            DataContext = axis;
            UserRightsEvaluator = userRightsEvaluator;
        }

        /// <summary>
        /// The registered name must match the wrapper property below; the value stays null when no
        /// evaluator is passed.
        /// </summary>
        public static readonly DependencyProperty UserRightsEvaluatorProperty =
            DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlEditBaseAxisLinearProperties), new FrameworkPropertyMetadata(null));
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty);
            }
            set
            {
                SetValue(UserRightsEvaluatorProperty, value);
            }
        }
    }
}
