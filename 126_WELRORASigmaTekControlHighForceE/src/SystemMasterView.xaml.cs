/*
 * Code-behind for the system master user control; its constructor only loads the XAML-defined
 * layout through InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Interaction logic for SystemMasterView.xaml
    /// </summary>
    public partial class SystemMasterView : UserControl
    {
        public SystemMasterView()
        {
            InitializeComponent();
        }
    }
}
