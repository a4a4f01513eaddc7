/*
 * A window bound to a ViewModelRemark: the view-model constructor passes the window to the view
 * model through SetView and makes the view model its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SPCModel.ViewModels;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowRemark.xaml
    /// </summary>
    public partial class ViewWindowRemark : Window
    {

        private ViewModelRemark _viewmodel;
        /// <summary>
        /// The parameterless constructor leaves _viewmodel null and sets no DataContext.
        /// </summary>
        public ViewWindowRemark()
        {
            InitializeComponent();
        }
        public ViewWindowRemark(ViewModelRemark viewmodel)
            : this()
        {
            _viewmodel = viewmodel;
            _viewmodel.SetView(this);
            this.DataContext = viewmodel;
        }
    }
}
