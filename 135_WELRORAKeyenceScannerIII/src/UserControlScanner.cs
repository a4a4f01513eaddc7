/*
 * Hosts the manual scanner controls, binding the view to the given ScannerSR700Family by making it
 * the DataContext.
 */
namespace WELRORA.Keyence.ScannerIII
{
    using System.Windows.Controls;

    public partial class UserControlScanner : UserControl
    {
        private ScannerSR700Family scanner;

        public UserControlScanner(ScannerSR700Family scanner)
        {
            this.InitializeComponent();
            this.scanner = scanner;
            this.DataContext = scanner;
        }
    }
}
