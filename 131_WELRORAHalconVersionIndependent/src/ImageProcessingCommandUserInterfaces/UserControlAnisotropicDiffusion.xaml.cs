/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces
{
	/// <summary>
	/// Interaction logic for UserControlAnisotropicDiffusion.xaml
	/// </summary>
	public partial class UserControlAnisotropicDiffusion : UserControl
	{
		public UserControlAnisotropicDiffusion()
		{
			InitializeComponent();
		}
	}
}
