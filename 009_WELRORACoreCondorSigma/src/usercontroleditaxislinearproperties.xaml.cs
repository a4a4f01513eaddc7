/*
 * Edit panel for a linear axis that binds to the axis and embeds the base-axis editor the axis
 * itself produces. It exposes the preferred homing index and a table of homing positions for
 * binding, reading and writing them through the stored axis. The user rights evaluator is kept in
 * a dependency property.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlEditAxisLinearProperties.xaml
    /// </summary>
    public partial class UserControlEditAxisLinearProperties : UserControl
    {
        /// <summary>
        /// Because of WPF designer.
        /// </summary>
        public UserControlEditAxisLinearProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor used by this tester application.
        /// </summary>
        public UserControlEditAxisLinearProperties(AxisLinear axis, IUserRightsEvaluator userRightsEvaluator) : this()
        {
            axisLinear = axis;

            DataContext = axis;
            UserRightsEvaluator = userRightsEvaluator;

            // The embedded control comes from the axis and receives the same rights evaluator.
            placeHolderBaseClassControl.Content = axis.GetBaseUiElementEditProperies(userRightsEvaluator);
        }

        /// <summary>
        /// This is null when the designer constructor is used; the properties below then return
        /// defaults and ignore writes.
        /// </summary>
        private readonly AxisLinear axisLinear;

        public uint PreferredHomingPositionIndex
        {
            get { return axisLinear == null ? 0 : axisLinear.PreferredHomingPositionIndex; }
            set
            {
                if (axisLinear != null)
                    axisLinear.PreferredHomingPositionIndex = value;
            }
        }

        public ObservableDictionary<uint, string> HomingPositionsInfo
        {
            get
            {
                // Built anew on every read, walking ReferenceSegments from last to first. Each key
                // is the segment Index, and each value is its Position times 1000 in eight columns
                // with one decimal plus a space, so 0.0425 gives "    42.5 ". Segments that share
                // an Index produce the same key.
                ObservableDictionary<uint, string> homingPositionsInfo = [];

                if ((axisLinear != null) && (axisLinear.ReferenceSegments != null))
                {
                    for (int index = axisLinear.ReferenceSegments.Count - 1; index >= 0; index--)
                    {
                        ReferenceSegment referenceSegment = axisLinear.ReferenceSegments[index];
                        homingPositionsInfo.Add(referenceSegment.Index, string.Format("{0,8:F1} ", referenceSegment.Position * 1000.0));
                    }
                }

                return homingPositionsInfo;
            }
        }

        /// <summary>
        /// Registered under the wrapper's name with a null default, so XAML bindings and the
        /// wrapper below share one value.
        /// </summary>
        public static readonly DependencyProperty UserRightsEvaluatorProperty =
            DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlEditAxisLinearProperties), new FrameworkPropertyMetadata(null));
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
