/*
 * Small dialog, kept out of the taskbar, that hosts the methods-and-forms control built for the
 * given tester and closes on OK without returning a result.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public partial class WindowSensorMethodForm : Window
    {
        public WindowSensorMethodForm()
        {
            InitializeComponent();
        }

        public WindowSensorMethodForm(ITester tester)
            : this()
        {
            this.ShowInTaskbar = false;
            groupMUMethodForms.Content = new UserControlMUMethodsandForms(tester);
        }


        private void ButtonOkay_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
