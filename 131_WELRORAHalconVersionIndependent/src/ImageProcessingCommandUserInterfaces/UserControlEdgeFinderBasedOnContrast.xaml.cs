/*
 * Code-behind for a WPF user control; the constructor only calls InitializeComponent, so all
 * content and bindings come from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlEdgeFinderBasedOnContrast.xaml
	/// </summary>
	public partial class UserControlEdgeFinderBasedOnContrast : UserControl
	{
		public UserControlEdgeFinderBasedOnContrast()
		{
			InitializeComponent();
		}
	}
}
