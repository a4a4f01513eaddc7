using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlClosestToRowCol.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class UserControlClosestToRowCol : UserControl
	{
		public UserControlClosestToRowCol()
		{
			InitializeComponent();
		}
	}
}
