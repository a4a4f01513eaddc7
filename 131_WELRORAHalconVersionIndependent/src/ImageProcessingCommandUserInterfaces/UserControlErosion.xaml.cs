/*
 * Code-behind for a WPF user control with no logic of its own; the constructor just loads its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlErosion.xaml
	/// </summary>
	public partial class UserControlErosion : UserControl
	{
		public UserControlErosion()
		{
			InitializeComponent();
		}
	}
}
