using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.Views
{
	/// <summary>
	/// Interaction logic for ViewMeasureSizeOrArea.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class ViewMeasureSizeOrArea : UserControl
	{
		public ViewMeasureSizeOrArea()
		{
			InitializeComponent();
		}
	}
}
