/*
 * Code-behind for the stack light view; the constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SigmaTek.Base
{
    /// <summary>
    /// Interaction logic for BalluffStackLightView.xaml
    /// </summary>
    public partial class BalluffStackLightView : UserControl
    {
        public BalluffStackLightView()
        {
            InitializeComponent();
        }
    }
}
