/*
 * A window that shows a MatrixEntry as its data context, labels it with the current length unit
 * and closes on OK.
 */
using AutomationModel.Entries;
using System;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaktionslogik für WindowOffsetMatrix.xaml
    /// </summary>
    public partial class WindowOffsetMatrix : Window
    {
        public WindowOffsetMatrix()
        {
            InitializeComponent();
        }
        public WindowOffsetMatrix(MatrixEntry defMatrix) : this()
        {
            this.DataContext = defMatrix;
            this.textUnit.Text = UnitLengthPreset.UnitInBrackets;
        }
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Logs the operator action before closing, and any exception from Close goes to the
            // shared handler instead of propagating.
            Utils45.OperatorLogSend(this, nameof(buttonOK_Click));

            try
            {
                Close();
            }
            catch (Exception exception)
            {

                Utils.HandleException(exception, false);
            }
        }
    }
}
