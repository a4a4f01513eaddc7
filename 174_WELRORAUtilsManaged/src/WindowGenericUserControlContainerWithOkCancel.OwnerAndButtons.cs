namespace WELRORA.UtilsManaged
{
	using System.Windows;

	public partial class WindowGenericUserControlContainerWithOkCancel
	{
		/// <summary>
		/// A dialog: the hosted element with OK and Cancel (MessageBoxButton.OK shows only OK).
		/// </summary>
		public WindowGenericUserControlContainerWithOkCancel(Window owner, MessageBoxButton buttons)
			: this()
		{
			if (owner != null)
				Utils.CopyWindowStyle(this, owner);
			// Detaches the hosted element on unload, so it can be added to another window.
			this.Unloaded += (s, e) => this.placeHolderAnyUserControl.Children.Clear();
			if (buttons == MessageBoxButton.OK)
				this.btnCancel.Visibility = Visibility.Collapsed;
		}
	}
}
