/*
 * Shows an object that supplies printable content and lets the user print it, preview it or close
 * the window. The constructor keeps the object and hands it to printableSection for on-screen
 * display, while the print and preview handlers each build a new UserControlLogoWrapper around the
 * same object (passing true) and give it to UtilsPrint. Exceptions from closing or printing go to
 * HandleException(false) instead of propagating.
 */
using System.Windows;
using System.Windows.Input;

namespace WELRORA.UtilsManaged
{
	/// <summary>
	/// Interaction logic for WindowCustomerSpecificClosePrint.xaml
	/// </summary>
	public partial class WindowCustomerSpecificClosePrint : Window
	{
		private IEncapsulatesDataToBePrinted encapsulatedData;
		
		public WindowCustomerSpecificClosePrint()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() runs InitializeComponent first, so printableSection exists before
		/// WrapUserControl is called on it.
		/// </summary>
		public WindowCustomerSpecificClosePrint(IEncapsulatesDataToBePrinted encapsulatedData) : this()
		{
			this.encapsulatedData = encapsulatedData;
			this.printableSection.WrapUserControl(encapsulatedData);
		}

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Utils.OperatorLogSend(this, System.Reflection.MethodBase.GetCurrentMethod().Name);
            try
            {
                this.Close();
            }
            catch (System.Exception exc)
            {
                exc.HandleException(false);
            }
        }

		private void excutePrintPreview(object sender, ExecutedRoutedEventArgs e)
		{
            try
            {
                UtilsPrint.PrintPreview(new UserControlLogoWrapper(this.encapsulatedData, true), true);
            }
            catch (System.Exception exc)
            {
                exc.HandleException(false);
            }
		}


        private void excutePrint(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                UtilsPrint.Print(new UserControlLogoWrapper(this.encapsulatedData, true), true);
            }
            catch (System.Exception exc)
            {
                exc.HandleException(false);
            }
        }

		/// <summary>
		/// Any command bound to this handler is reported as always available, so its button is
		/// never disabled.
		/// </summary>
		void CommandCanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
	}
}
