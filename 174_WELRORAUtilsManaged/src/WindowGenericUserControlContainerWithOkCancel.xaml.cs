/*
 * Hosts arbitrary UI elements, added through AddUIElement, in a placeholder panel; the
 * owner-taking constructor copies the owner's style and turns the dialog into a single Close
 * button.
 */
namespace WELRORA.UtilsManaged
{
	using System.Windows;
	using System.Windows.Controls;

	public partial class WindowGenericUserControlContainerWithOkCancel : Window
	{
		public WindowGenericUserControlContainerWithOkCancel()
		{
			this.InitializeComponent();
		}
		
		public WindowGenericUserControlContainerWithOkCancel(Window owner)
			: this()
		{
			if (owner != null)
				Utils.CopyWindowStyle(this, owner);
			// Clearing on unload detaches hosted elements, so they can be placed in another parent
			// later.
			this.Unloaded += (s, e) => this.placeHolderAnyUserControl.Children.Clear();
			// just a button
			this.btnCancel.Content = "Close";
            this.btnOk.Visibility = Visibility.Hidden;
		}

		public void AddUIElement(UIElement uiElement)
		{
            this.placeHolderAnyUserControl.Children.Add(uiElement);
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// When shown with ShowDialog, setting DialogResult closes the window and returns true.
			this.DialogResult = true;
		}
	}
}
