/*
 * Code-behind for a WPF editor that binds to a MatrixEntry and opens an offset dialog for it. The
 * parameterless constructor loads the XAML and fills in the length unit label. The other
 * constructor chains to it and then sets the entry as the data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using AutomationModel.Entries;
using AutomationModel.Views;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditDefineMatrixCommand.xaml
    /// </summary>
    public partial class UserControlEditDefineMatrixCommand : UserControl
    {
        private MatrixEntry _MatrixEntry;

        public UserControlEditDefineMatrixCommand()
        {
            InitializeComponent();
            txUnit.Text = UnitLengthPreset.UnitInBrackets;
        }

        public UserControlEditDefineMatrixCommand(MatrixEntry automationEntry)
            : this()
        {
            // With a null entry, both _MatrixEntry and DataContext are left unset.
            if (automationEntry == null)
                return;
            _MatrixEntry = automationEntry;
            DataContext = _MatrixEntry;
        }
        
        /// <summary>
        /// Logs the click, then opens WindowOffsetMatrix modally on the same entry. Any exception
        /// goes to Utils.HandleException instead of escaping the click handler.
        /// </summary>
        private void btnOffsetParameters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnOffsetParameters_Click");

            try
            {
                WindowOffsetMatrix wow = new WindowOffsetMatrix(_MatrixEntry);
                wow.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
