using System.Windows.Controls;

namespace WELRORA.Halcon.VersionIndependent.Views
{
	/// <summary>
	/// Interaction logic for ViewAccessChannel.xaml; the settings reach it by binding to its DataContext.
	/// </summary>
	public partial class ViewAccessChannel : UserControl
	{
		public ViewAccessChannel()
		{
			InitializeComponent();
		}
	}
}
