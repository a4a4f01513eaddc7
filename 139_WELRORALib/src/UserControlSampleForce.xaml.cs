/*
 * Shows a force sample's measurement list and force statistics. Context-menu actions view, edit
 * and delete measurements, and check boxes toggle whether a measurement counts in the statistics.
 * The list and statistics panel are rewired whenever the data context changes, and each toggle
 * saves the measurement before updating the sample's statistics.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    public partial class UserControlSampleForce : UserControl
    {
        // Attributes
        Window owner;
        MachineParameters machineParameters;

        // Methods
        public UserControlSampleForce(Window owner, SampleForceMeasurements sample, MachineParameters machineParameters)
        {
            InitializeComponent();
            this.owner = owner;
            this.machineParameters = machineParameters;
            // Subscribed before the data context is set, so the first assignment already fills the
            // list and the statistics panel.
            DataContextChanged += UserControl_DataContextChanged;
            DataContext = sample;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var sample = DataContext as SampleForceMeasurements;
            if (sample != null)
            {
                listViewMeasurements.ItemsSource = sample.Measurements;
                spStatsForce.DataContext = sample.StatsForce;
            }
        }

        /// <summary>
        /// Opens a separate non-modal result window for each selected force measurement and skips
        /// other item types.
        /// </summary>
        private void MenuItem_ViewClick(object sender, RoutedEventArgs e)
        {
            IList selectedItems = listViewMeasurements.SelectedItems;
            foreach (var measurement in selectedItems)
            {
                var mf = measurement as MeasurementForce;
                if (mf != null)
                {
                    var w = mf.GetResultWindow(owner, machineParameters);
                    if (w != null) w.Show();
                }
            }
        }

        /// <summary>
        /// The sample does the deletion; any failure is reported instead of escaping the click
        /// handler.
        /// </summary>
        private void MenuItem_DeleteClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var sample = DataContext as BaseSample;
                sample.DeleteMeasurementsSelectedInListView(listViewMeasurements.SelectedItems);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The measurement is found through the check box's binding. Adding its one value is enough
        /// here, because checking only brings a value into the statistics.
        /// </summary>
        private void cbUseInStatistics_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var cb         = sender as CheckBox;
                var b          = cb.GetBindingExpression(CheckBox.IsCheckedProperty);
                var m          = b.DataItem as BaseMeasurement;
                m.Save();

                var sample = DataContext as BaseSample;
                sample.AddToStatistics(m);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Utils.DescribeException(ex));
            }
        }

        /// <summary>
        /// Unchecking needs a full rebuild because the value must leave the statistics. Unlike the
        /// Checked handler, errors here go to HandleException rather than only to the trace.
        /// </summary>
        private void cbUseInStatistics_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                var cb          = sender as CheckBox;
                var b           = cb.GetBindingExpression(CheckBox.IsCheckedProperty); 
                var m           = b.DataItem as BaseMeasurement;
                m.Save();

                var sample = DataContext as BaseSample;     
                sample.RebuildStatistics();
            }
            catch(Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Only the primary selection is edited, in a modal dialog.
        /// </summary>
        private void MenuItem_EditClick(object sender, RoutedEventArgs e)
        {
            var m = listViewMeasurements.SelectedItem as BaseMeasurement;

            if (m != null)
            {
                var w = m.GetMeasurementEditDialog(owner);

                if (w != null) w.ShowDialog();
            }
        }
    }
}
