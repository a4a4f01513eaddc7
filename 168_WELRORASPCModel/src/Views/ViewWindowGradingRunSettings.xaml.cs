/*
 * A dialog that hosts the grading-run control supplied by the view model's GradingRunSettings.
 * Because no DialogResult is set, OK is reported only by setting Confirmed on the view model.
 */
using System.Windows;
using WELRORA.SPCModel.ViewModels;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowGradingRunSettings.xaml
    /// </summary>
    public partial class ViewWindowGradingRunSettings : Window
    {
        ViewModelGradingRunSettings _viewmodel;

        public ViewWindowGradingRunSettings(ViewModelGradingRunSettings viewmodel)
        {
            InitializeComponent();
            _viewmodel = viewmodel;
            this.DataContext = viewmodel;

            // A null viewmodel or a null GradingRunSettings throws here, because the control is
            // built once at construction.
            groupGradingRunSettings.Content = viewmodel.GradingRunSettings.GetGradingRunControl();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            _viewmodel.Confirmed = true;
            Close();
        }
    }
}
