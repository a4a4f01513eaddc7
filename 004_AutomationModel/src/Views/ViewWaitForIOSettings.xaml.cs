using System.Windows;

namespace AutomationModel.Views
{
	/// <summary>
	/// Interaction logic for ViewWaitForIOSettings.xaml
	/// </summary>
	public partial class ViewWaitForIOSettings : Window
	{
		/// <summary>
		/// Window defined entirely in XAML; the constructor only loads the markup.
		/// </summary>
		public ViewWaitForIOSettings()
		{
			this.InitializeComponent();
		}
	}
}
