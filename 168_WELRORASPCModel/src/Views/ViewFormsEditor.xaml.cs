/*
 * Code-behind for a user control whose constructor only loads the content declared in its XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;
using WELRORA.SPCModel.ViewModels;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewFormsEditor.xaml
    /// </summary>
    public partial class ViewFormsEditor : UserControl
    {
        public ViewFormsEditor()
        {
            InitializeComponent();
        }
    }
}
