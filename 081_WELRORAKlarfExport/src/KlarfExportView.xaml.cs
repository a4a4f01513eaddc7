using System.Windows.Controls;

namespace WELRORA.KlarfExport
{
    /// <summary>
    /// Interaction logic for KlarfExportView.xaml
    /// </summary>
    public partial class KlarfExportView : UserControl
    {
        public KlarfExportView()
        {
            // Loads the layout declared in markup; skipping it leaves the control blank.
            InitializeComponent();
        }
    }
}
