/*
 * A modal options window that copies its owner's style and reports true when OK is pressed.
 */
using System.Windows;
using WELRORA.UtilsManaged;
using System.Windows.Controls;

namespace WELRORA.jalberix {
	/// <summary>
	/// Interaction logic for OptionsDialog.xaml
	/// </summary>
	public partial class OptionsDialog : Window
	{
		public OptionsDialog(Window owner)
		{
			InitializeComponent();
			Utils.CopyWindowStyle(this, owner);
		}

		void btnOkClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog.
			this.DialogResult = true;
		}
	}
}
