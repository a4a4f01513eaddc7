using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.Views
{
	/// <summary>
	/// Interaction logic for ViewMeasureDistancesOrAnglesBetweenRegions.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class ViewMeasureDistancesOrAnglesBetweenRegions : UserControl
	{
		public ViewMeasureDistancesOrAnglesBetweenRegions()
		{
			InitializeComponent();
		}
	}
}
