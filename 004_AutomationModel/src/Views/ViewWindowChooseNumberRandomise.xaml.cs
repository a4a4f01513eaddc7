/*
 * Modal dialog for entering a number through a ViewModelViewWindowChooseNumberRandomise. An
 * overload also sets the title and seeds the number, and the caller tells OK from Cancel by the
 * ShowDialog result.
 */
using System;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    public partial class ViewWindowChooseNumberRandomise : Window
    {
        public ViewWindowChooseNumberRandomise(ViewModelViewWindowChooseNumberRandomise viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }

        /// <param name="defaultNumber"> the given default number is the same as that set in the settings </param>
        public ViewWindowChooseNumberRandomise(ViewModelViewWindowChooseNumberRandomise viewmodel, string title, int defaultNumber) : this(viewmodel)
        {
            // The chained constructor has already set DataContext to the view model, so the cast
            // below finds it; a null view model would make the Number assignment throw.
            Title = title;
            (DataContext as ViewModelViewWindowChooseNumberRandomise).Number = defaultNumber;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, @"ButtonCancel_Click");

            try
            {
                // Closing without setting DialogResult makes ShowDialog return false, so the
                // caller treats this as cancelled.
                Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, @"ButtonOk_Click");

            try
            {
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
