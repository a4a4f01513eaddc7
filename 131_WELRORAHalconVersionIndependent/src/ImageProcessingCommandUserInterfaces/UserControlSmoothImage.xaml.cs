/*
 * Code-behind for a WPF user control that only loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlSmoothImage.xaml
	/// </summary>
	public partial class UserControlSmoothImage : UserControl
	{
		public UserControlSmoothImage()
		{
			InitializeComponent();
		}
	}
}
