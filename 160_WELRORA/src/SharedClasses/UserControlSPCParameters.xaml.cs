/*
 * Hosts the SPC parameter fields; it has no logic beyond loading its layout.
 */
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// Interaction logic for UserControlSPCParameters.xaml
	/// </summary>
	public partial class UserControlSPCParameters : UserControl
	{
		public UserControlSPCParameters()
		{
			InitializeComponent();
		}
	}
}
