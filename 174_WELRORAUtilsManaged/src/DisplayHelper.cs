using System.Diagnostics;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    // single-functioned wizard
    public abstract class DisplayHelper : IEncapsulatesDataToBePrinted, IShowGraph
    {
        public abstract UIElement GetUIElementToPrint(bool print);

        /// <summary>
        /// Title and FileName are set by derived classes.
        /// </summary>
        public string Title { get; protected set; }

        // fileName for saving an image
        public string FileName { get; protected set; }

        // same for both at the time of this writing
        public string CompanyString { get; private set; }
        public string CompanyLogoLocation { get; private set; }

		protected DisplayHelper(string companyString, string companyLogoLocation)
		{
			this.CompanyString = companyString;
			this.CompanyLogoLocation = companyLogoLocation;
		}

        // to restore the window size
        byte[] serializedWindowPlacement;

        // returns null until the window containing this UserControl has been opened
        public byte[] GetSerializedWindowPlacement()
        {
            return this.serializedWindowPlacement;
        }

        public void Show(Window parentWindow)
        {
            Show(parentWindow, 0);
        }

        // used for wizard to limit the width of the Window but still display the diagonal incl. the last description page containing the Next button
        // for training, the max width limits the graphs showm and causes an exception by trying to reference an empty databse, for example
        public void Show(Window parentWindow, double maxWidth)
        {
            // This helper is passed as the printable data, so GetUIElementToPrint supplies the
            // window's content.
            WindowCustomerSpecificClosePrint win = new WindowCustomerSpecificClosePrint(this);
            Utils.CopyWindowStyle(win, parentWindow); // user's

            // Zero means "no limit": the window keeps its default MaxWidth.
            if (maxWidth != 0)
                win.MaxWidth = maxWidth;
            Trace.WriteLine($"w.MaxWidth = {win.MaxWidth}");
            win.Closing += (s, e) =>
                {
                    // Placement is captured during Closing, before the window is gone, and before
                    // subscribers can cancel the close.
                    this.serializedWindowPlacement = Utils.SerializeWindowPlacement(s as Window);
                    if (this.Closing != null)
                        this.Closing(s, e);
                };
            win.Show();
        }

        public event System.ComponentModel.CancelEventHandler Closing;
    }
}
