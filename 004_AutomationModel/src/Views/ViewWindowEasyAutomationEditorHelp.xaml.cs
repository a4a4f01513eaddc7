/*
 * Help window with no data binding or logging in its code-behind; its one handler closes it
 * without setting any DialogResult.
 */
using System.Windows;

namespace AutomationModel.Views
{
    public partial class ViewWindowEasyAutomationEditorHelp : Window
    {
        public ViewWindowEasyAutomationEditorHelp()
        {
            InitializeComponent();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
