/*
 * Code-behind for a WPF dialog window; clicking OK writes the click to the operator log and then
 * closes the dialog with a true result.
 */
namespace WELRORA.CondorSigma.Views
{
	using System.Windows;
	using System.Windows.Controls;
	using UtilsManaged45;

	/// <summary>
	/// Interaktionslogik für ViewWindowBarcodeParser.xaml
	/// </summary>
	public partial class ViewWindowBarcodeParser : Window
	{
		public ViewWindowBarcodeParser()
		{
			InitializeComponent();
		}

		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "BtnOk_Click");
			DialogResult = true;
		}
	}
}
