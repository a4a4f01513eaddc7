/*
 * Code-behind for a window that only loads its XAML-defined content in the constructor; it holds
 * no state and handles no events of its own.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowInitialPositionMatrix.xaml
    /// </summary>
    public partial class ViewWindowInitialPositionMatrix : Window
    {
        #region constructors
        public ViewWindowInitialPositionMatrix()
        {
            InitializeComponent();
        }

        #endregion constructors
    }
}
