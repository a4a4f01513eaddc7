using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlInvert.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class UserControlInvert : UserControl
	{
		public UserControlInvert()
		{
			InitializeComponent();
		}
	}
}
