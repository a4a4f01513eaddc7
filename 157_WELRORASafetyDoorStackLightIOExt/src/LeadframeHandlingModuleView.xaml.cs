/*
 * Code-behind for a WPF user control whose only logic is loading its XAML through
 * InitializeComponent.
 */
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
	public partial class LeadframeHandlingModuleView : UserControl
	{
		public LeadframeHandlingModuleView()
		{
			InitializeComponent();
		}
	}
}
