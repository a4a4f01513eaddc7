using System.Windows;

namespace AutomationModel.Views
{
    public partial class ViewWindowSetTransferPosition : Window
    {
        /// <summary>
        /// Creates the empty window; its markup declares no content, so nothing is shown beyond the
        /// frame.
        /// </summary>
        public ViewWindowSetTransferPosition()
        {
            InitializeComponent();
        }
    }
}
