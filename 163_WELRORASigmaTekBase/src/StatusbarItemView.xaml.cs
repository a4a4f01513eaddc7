/*
 * WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using OnlineSigmatek;

namespace WELRORA.SigmaTek.Base
{
    public partial class StatusbarItemView : UserControl
    {
        public StatusbarItemView()
        {
            InitializeComponent();
        }
    }
}
