using System.Windows.Controls;

namespace AutomationModel.Views
{
	/// <summary>
	/// Interaction logic for ViewUserControlSensorEntry.xaml
	/// </summary>
	public partial class ViewUserControlSensorEntry : UserControl
	{
		/// <summary>
		/// Holds only the XAML-defined layout; there is no code-behind logic.
		/// </summary>
		public ViewUserControlSensorEntry()
		{
			this.InitializeComponent();
		}
	}
}
