using System.Windows;

namespace WELRORA.Halcon.VersionIndependent.Views
{
	/// <summary>
	/// Interaction logic for ViewShapeModel.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class ViewShapeModel : Window
	{
		public ViewShapeModel()
		{
			InitializeComponent();
		}
	}
}
