/*
 * Code-behind for a WPF user control whose only code is the constructor loading the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlFillUpRegion.xaml
	/// </summary>
	public partial class UserControlFillUpRegion : UserControl
	{
		public UserControlFillUpRegion()
		{
			InitializeComponent();
		}
	}
}
