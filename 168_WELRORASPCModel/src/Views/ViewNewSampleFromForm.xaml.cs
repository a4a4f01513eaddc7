using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;
using WELRORA.XceedDatagridExtensions;

namespace WELRORA.SPCModel.Views
{
	public partial class ViewNewSampleFromForm : Window
	{
		public ViewNewSampleFromForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// OK accepts the entered form values: the caller reads them only when the dialog returns true.
		/// </summary>
		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			DialogResult = true;
		}
	}
}
