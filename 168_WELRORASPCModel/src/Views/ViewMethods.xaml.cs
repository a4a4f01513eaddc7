/*
 * Grid view of methods that restores the grid's column layout from an XML file when it loads and
 * saves the layout back when it unloads. It also pushes the selected row into the view model as
 * the selected method. Both file steps use the same path, so a saved layout can only come back
 * when the application base directory is known.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.XceedDatagridExtensions;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewMethods.xaml
    /// </summary>
    public partial class ViewMethods : UserControl
    {
        public ViewMethods()
        {
            InitializeComponent();
        }

        public string GetDataGridSettingsFileName()
        {
            var appdir = SPCModel.GetApplicationDirectories();
            // No directories, or no base directory, gives null instead of a path, and the load and
            // save helpers then receive that null.
            if (appdir?.BaseDir == null)
                return null;

            return Path.Combine(appdir.BaseDir, "ViewMethods.xml");
        }

        private void ViewMethods_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Trace.WriteLine("ViewMethods_Loaded");
            try
            {
                UtilsXceed.DataGridLoadSettingsWithoutTitle(xcdgDataGridControl, GetDataGridSettingsFileName());
            }
            catch (Exception exception)
            {
                // Layout errors go to HandleException instead of propagating, so a bad or missing
                // settings file does not break the Loaded handler.
                exception.HandleException(false);
            }
        }

        /// <summary>
        /// The row chosen in the grid is the method that copy, delete and settings act on.
        /// </summary>
        private void xcdgDataGridControl_SelectionChanged(object sender, Xceed.Wpf.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            if (DataContext is ViewModels.ViewModelMethods viewModel)
            {
                // No selection, or a row that is not a ViewModelSPCMethod, sets the selected
                // method to null.
                viewModel.SelectedMethod = xcdgDataGridControl.SelectedItem as ViewModels.ViewModelSPCMethod;
            }
        }

        private void ViewMethods_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Trace.WriteLine("ViewMethods_Unloaded");
            try
            {
                UtilsXceed.DataGridSaveSettings(xcdgDataGridControl, GetDataGridSettingsFileName());
            }
            catch (Exception exception)
            {
                // Save errors are handled the same way as load errors, so unloading always
                // completes.
                exception.HandleException(false);
            }
        }
    }
}
