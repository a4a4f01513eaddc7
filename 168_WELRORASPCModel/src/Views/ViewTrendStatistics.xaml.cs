using System.Windows;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewTrendStatistics.xaml
    /// </summary>
    public partial class ViewTrendStatistics
    {
        /// <summary>
        /// The view switching radio buttons live in XAML; there is no code-behind logic.
        /// </summary>
        public ViewTrendStatistics()
        {
            InitializeComponent();
        }
    }
}
