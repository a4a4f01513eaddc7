/*
 * Result code group editor view that has no behaviour in code beyond building its XAML content.
 */
using System.Windows;
using Xceed.Wpf.DataGrid;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.Views
{
    public partial class ViewResultcodeGroupEditor
    {
        public ViewResultcodeGroupEditor()
        {
            InitializeComponent();
        }
    }
}
