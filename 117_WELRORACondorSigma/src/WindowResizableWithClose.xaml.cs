/*
 * Shows any caller-supplied UI element inside a resizable window, placing it in the
 * contentUIElement host at construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowResizableWithClose.xaml
    /// </summary>
    public partial class WindowResizableWithClose : Window
    {
        public WindowResizableWithClose(UIElement content)
        {
            InitializeComponent();
            contentUIElement.Content = content;
        }
    }
}
