/*
 * Lets the operator pick one export type from a list. The choice comes back through the static
 * SelectedExportType, which every construction resets to null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class WindowExportTypes : Window
    {
        public static ISPCDataExport SelectedExportType;

        public WindowExportTypes()
        {
            InitializeComponent();

            //Set reference to null, just to be sure that it's emty
            SelectedExportType = null;
        }

        public WindowExportTypes(List<ISPCDataExport> exportTypes) : this()  // Default values need to be evaluated last! See http://msdn.microsoft.com/en-US/library/tydf6dzb.aspx
        {
            lbExportTypes.ItemsSource = exportTypes;
            // The first entry is preselected, so OK returns it unless another is chosen.
            lbExportTypes.SelectedIndex = 0;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var result = lbExportTypes.SelectedItem as ISPCDataExport;
                // With no selection the static stays null, yet the window still closes; callers
                // read null as no choice.
                if (result != null)
                {
                    SelectedExportType = result;
                }

                Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
