/*
 * Code-behind for a WPF user control whose one button opens a modal dialog built over the
 * control's data context, treated as a ShapeModel.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using WELRORA.Halcon.VersionIndependent.ViewModel;
using WELRORA.Halcon.VersionIndependent.Views;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using static System.Diagnostics.Trace;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlShapeModel.xaml
	/// </summary>
	public partial class UserControlShapeModel : UserControl
	{
		public UserControlShapeModel()
		{
			InitializeComponent();
		}

		private void buttonTeachModel_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(buttonTeachModel_Click));
			try
			{
				// The as-cast yields null when DataContext is not a ShapeModel, and that null is
				// passed on to the view model.
				var vm = new ViewModelShapeModel(DataContext as ShapeModel, false);
				// Owner ties the dialog to the window hosting this control; GetWindow returns null
				// when the control is not in a window.
				var view = new ViewShapeModel() { DataContext = vm, Owner = Window.GetWindow(this) };
				view.ShowDialog();
			}
			catch (Exception exception)
			{
				// Failures while building or showing the dialog go to the shared handler instead
				// of leaving the click handler.
				Utils.HandleException(exception, false);
			}
		}
	}
}
