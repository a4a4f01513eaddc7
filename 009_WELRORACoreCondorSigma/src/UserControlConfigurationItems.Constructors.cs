/*
 * Constructors for two WPF user controls that each only call InitializeComponent, which builds the
 * element tree declared in their XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlConfigurationItems.xaml
    /// </summary>
    public partial class UserControlConfigurationItems : UserControl
    {
        public UserControlConfigurationItems()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for UserControlConfigureAutomaticApplicationOfAirValve.xaml
    /// </summary>
    public partial class UserControlConfigureAutomaticApplicationOfAirValve : UserControl
    {
        /// <summary>
        /// The constructor adds no behaviour beyond loading its markup.
        /// </summary>
        public UserControlConfigureAutomaticApplicationOfAirValve()
        {
            InitializeComponent();
        }
    }
}
