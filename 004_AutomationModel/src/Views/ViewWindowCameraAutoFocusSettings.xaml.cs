using System.Windows;

namespace AutomationModel.Views
{
	/// <summary>
	/// Interaction logic for ViewWindowCameraAutoFocusSettings.xaml
	/// </summary>
	public partial class ViewWindowCameraAutoFocusSettings : Window
	{
		/// <summary>
		/// Window defined entirely in XAML; the constructor only loads the markup.
		/// </summary>
		public ViewWindowCameraAutoFocusSettings()
		{
			this.InitializeComponent();
		}
	}
}
