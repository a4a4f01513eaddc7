using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlResizeRegion.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class UserControlResizeRegion : UserControl
	{
		public UserControlResizeRegion()
		{
			InitializeComponent();
		}
	}
}
