using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlRememberCurrentRegion.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class UserControlRememberCurrentRegion : UserControl
	{
		public UserControlRememberCurrentRegion()
		{
			InitializeComponent();
		}
	}
}
