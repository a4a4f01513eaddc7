/*
 * Code-behind for the stacklight control; the constructor only builds the layout declared in XAML
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace StacklightState
{
	/// <summary>
	/// Interaction logic for UserControlStacklightState.xaml
	/// </summary>
	public partial class UserControlStacklightState : UserControl
	{
		public UserControlStacklightState()
		{
			InitializeComponent();
		}
	}
}
