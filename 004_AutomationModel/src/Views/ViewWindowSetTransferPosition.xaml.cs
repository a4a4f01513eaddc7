using System.Windows;

namespace AutomationModel.Views
{
    public partial class ViewWindowSetTransferPosition : Window
    {
        /// <summary>
        /// Creates the window from its markup; the caller sets the DataContext.
        /// </summary>
        public ViewWindowSetTransferPosition()
        {
            InitializeComponent();
        }
    }
}
