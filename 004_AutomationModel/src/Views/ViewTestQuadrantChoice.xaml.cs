using System.Windows.Controls;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for <see cref="ViewTestQuadrantChoice" />.
    /// </summary>
    public partial class ViewTestQuadrantChoice : UserControl
    {
        /// <summary>
        /// Quadrant chooser carries no logic of its own; everything is declared in the XAML and its
        /// bindings.
        /// </summary>
        public ViewTestQuadrantChoice()
        {
            InitializeComponent();
        }
    }
}
