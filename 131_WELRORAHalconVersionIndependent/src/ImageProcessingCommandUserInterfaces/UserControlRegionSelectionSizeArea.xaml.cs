using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlRegionSelectionSizeArea.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class UserControlRegionSelectionSizeArea : UserControl
	{
		public UserControlRegionSelectionSizeArea()
		{
			InitializeComponent();
		}
	}
}
