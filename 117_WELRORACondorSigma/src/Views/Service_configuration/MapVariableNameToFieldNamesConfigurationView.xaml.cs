/*
 * WPF user control code-behind; it declares only a constructor, leaving all content to XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Service_configuration
{
    /// <summary>
    /// Interaction logic for MapVariableNameToFieldNamesConfigurationView.xaml
    /// </summary>
    public partial class MapVariableNameToFieldNamesConfigurationView : UserControl
    {
        public MapVariableNameToFieldNamesConfigurationView()
        {
            // Loads the markup into named elements.
            InitializeComponent();
        }

    }
}
