/*
 * Run statistics view that takes its view model in the constructor and binds to it as its data
 * context.
 */
using System.Windows.Controls;
using WELRORA.SPCModel.ViewModels;

namespace WELRORA.SPCModel.Views
{
    public partial class ViewRunStatistics : UserControl
    {
        public ViewRunStatistics(ViewModelRunStatistics viewmodel)
        {
            InitializeComponent();
            this.DataContext = viewmodel;
        }
    }
}
