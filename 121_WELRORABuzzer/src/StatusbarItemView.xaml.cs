/*
 * Code-behind for the buzzer's status bar item; it only loads the XAML, and
 * ControlBuzzer.UIElementStatusBar sets the view model as DataContext.
 */
using System.Windows.Controls;

namespace WELRORA.Buzzer
{
    /// <summary>
    /// Interaction logic for StatusbarItemView.xaml
    /// </summary>
    public partial class StatusbarItemView : UserControl
    {
        #region Constructor

        public StatusbarItemView()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
