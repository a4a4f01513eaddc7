using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlSetColor.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class UserControlSetColor : UserControl
	{
		public UserControlSetColor()
		{
			InitializeComponent();
		}
	}
}
