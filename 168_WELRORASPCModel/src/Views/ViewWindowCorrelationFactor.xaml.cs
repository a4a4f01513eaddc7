/*
 * Correlation factor window that keeps its view model both as data context and in a field, so OK
 * can mark it confirmed before closing.
 */
using System.Windows;
using WELRORA.SPCModel.ViewModels;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowCorrelationFactor.xaml
    /// </summary>
    public partial class ViewWindowCorrelationFactor
    {
        private ViewModelCorrelationFactor _viewmodel;

        public ViewWindowCorrelationFactor(ViewModelCorrelationFactor viewmodel)
        {
            InitializeComponent();
            _viewmodel = viewmodel;
            this.DataContext = viewmodel;
        }

        public ViewWindowCorrelationFactor(Window owner, ViewModelCorrelationFactor viewmodel)
            : this(viewmodel)
        {
            // Owner is set after the chained constructor has built the content and bound the view
            // model.
            Owner = owner;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Confirmed is set before Close, so the caller sees it once the window is gone.
            // Closing any other way leaves it untouched.
            _viewmodel.Confirmed = true;
            this.Close();
        }
    }
}
