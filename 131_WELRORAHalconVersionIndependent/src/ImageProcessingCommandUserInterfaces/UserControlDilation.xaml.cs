/*
 * Code-behind for a WPF user control that holds no logic beyond loading its XAML layout in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;


namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlDilation.xaml
	/// </summary>
	public partial class UserControlDilation : UserControl
	{
		public UserControlDilation()
		{
			InitializeComponent();
		}
	}
}
