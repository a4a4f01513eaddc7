using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;
using WELRORA.XceedDatagridExtensions;

namespace WELRORA.SPCModel.Views
{
	public partial class ViewNewSampleFromForm : Window
	{
		/// <summary>
		/// This window has no code-behind logic; everything it shows is declared in XAML.
		/// </summary>
		public ViewNewSampleFromForm()
		{
			InitializeComponent();
		}
	}
}
