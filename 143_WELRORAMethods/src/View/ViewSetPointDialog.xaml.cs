/*
 * Code-behind for a dialog window whose OK button records the click in the operator log and then
 * closes the window.
 */
using System;
using System.Windows;
using WELRORA.Methods;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Methods.View {
    public partial class ViewSetPointDialog : Window {
        public ViewSetPointDialog() {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e) {
            // Logged before the close attempt, so the click is recorded even if closing throws.
            Utils45.OperatorLogSend(this, "ButtonOK_Click");

            try {
                Close();
            }
            catch(Exception ex) {
                Utils.HandleException(ex, false);
            }
        } //ButtonOK_Click
    }
}
