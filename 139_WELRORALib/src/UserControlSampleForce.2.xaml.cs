/*
 * Shows the force measurements of one sample in a list with their statistics, and handles the
 * list's context menu and the per-row "use in statistics" check box. The constructor hooks
 * DataContextChanged before assigning the sample, so the handler wires the list and the statistics
 * panel on that first assignment and again on any later change. Row actions either open windows
 * for selected measurements or save the toggled measurement and update the sample's statistics;
 * most handlers trace exceptions instead of letting them escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using WELRORA.UtilsManaged;
using WELRORA.Statistics;

namespace WELRORA.Lib
{
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public partial class UserControlSampleForce : UserControl
	{
		//============================================================================================================
		#region private member variables
		Window owner;
		MachineParameters machineParameters;
		#endregion
		
		//============================================================================================================
		#region public constructors
		public UserControlSampleForce(Window owner, SampleForceMeasurements sample, MachineParameters machineParameters)
		{
			InitializeComponent();
			this.owner = owner;
			this.machineParameters = machineParameters;
			
			// register Event Handler to update listView and spStatsForce after change of sample's properties
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(UserControl_DataContextChanged);
			this.DataContext = sample;
		}
		#endregion
		
		//============================================================================================================
		#region public methods
		void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Any data context that is not a SampleForceMeasurements leaves the list and
			// statistics panel bound to whatever they had before.
			SampleForceMeasurements sample = this.DataContext as SampleForceMeasurements;
			if (sample != null)
			{
				// bind data in code --> more flexible
				listViewMeasurements.ItemsSource = sample.Measurements;
				spStatsForce.DataContext = sample.StatsForce;
			}
		}
		#endregion
		
		//============================================================================================================
		#region private helper methods
		void MenuItem_ViewClick(object sender, RoutedEventArgs e)
		{
			IList selectedItems = listViewMeasurements.SelectedItems;
			// The typed foreach casts every selected item, so each must be a MeasurementForce;
			// each opens its own non-modal window.
			foreach (MeasurementForce measurement in selectedItems)
			{
				Window w = measurement.GetResultWindow(owner, machineParameters);
				if (w != null)
					w.Show();
			}
		}
		
		void MenuItem_DeleteClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// A failing delete, including one caused by a data context that is not a
				// BaseSample, is only written to the trace.
				BaseSample sample = this.DataContext as BaseSample;
				sample.DeleteMeasurementsSelectedInListView(listViewMeasurements.SelectedItems);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.DescribeException());
			}
		}
		
		void cbUseInStatistics_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				CheckBox cb = (CheckBox) sender;
				BindingExpression be = cb.GetBindingExpression(CheckBox.IsCheckedProperty);
				// The measurement is the data item of the check box's IsChecked binding, that is,
				// the list row the box belongs to.
				BaseMeasurement m = (BaseMeasurement) be.DataItem;
				
				// save change
				m.Save();
				
				// update to reflect the change
				BaseSample sample = this.DataContext as BaseSample;
				// Checking adds just this one measurement to the statistics.
				sample.AddToStatistics(m);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.DescribeException());
			}
		}
		
		void cbUseInStatistics_Unchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				CheckBox cb = (CheckBox) sender;
				BindingExpression be = cb.GetBindingExpression(CheckBox.IsCheckedProperty);
				BaseMeasurement m = (BaseMeasurement) be.DataItem;
				
				// save change
				m.Save();
				
				// update to reflect the change
				BaseSample sample = this.DataContext as BaseSample;
				// Unchecking rebuilds the statistics as a whole rather than removing one entry.
				sample.RebuildStatistics();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.DescribeException());
			}
		}

		private void MenuItem_EditClick(object sender, RoutedEventArgs e)
		{
			// Only the primary selected item is edited, in a modal dialog; unlike the other
			// handlers, exceptions here are not caught.
			BaseMeasurement m = listViewMeasurements.SelectedItem as BaseMeasurement;
			if (m != null)
			{
				Window w = m.GetMeasurementEditDialog(owner);
				if (w != null)
					w.ShowDialog();
			}
		}
		#endregion
	}
}
