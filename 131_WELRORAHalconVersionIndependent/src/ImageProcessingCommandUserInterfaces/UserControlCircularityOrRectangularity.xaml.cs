using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlCircularityOrRectangularity.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class UserControlCircularityOrRectangularity : UserControl
	{
		public UserControlCircularityOrRectangularity()
		{
			InitializeComponent();
		}
	}
}
