using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlTransformShape.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class UserControlTransformShape : UserControl
	{
		public UserControlTransformShape()
		{
			InitializeComponent();
		}
	}
}
