/*
 * Loads the view's XAML markup and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCTokenExportFormatter.Views
{
    /// <summary>
    /// Lógica de interacción para ViewBaseSPCDataExport.xaml
    /// </summary>
    public partial class ViewBaseSPCDataExport : UserControl
    {
        public ViewBaseSPCDataExport()
        {
            InitializeComponent();
        }
    }
}
