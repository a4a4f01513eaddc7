using System.Windows;
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
	public partial class WindowCustomerSpecificClosePrint
	{
		/// <summary>
		/// The window for a view that comes as two copies (AddUserControl): one shown here, one printed;
		/// a WPF element can have one parent only.
		/// </summary>
		public WindowCustomerSpecificClosePrint(string title, string fileName, string companyString, string companyLogoLocation) : this()
		{
			this.encapsulatedData = new TwoUserControlsToPrint { Title = title, FileName = fileName, CompanyString = companyString, CompanyLogoLocation = companyLogoLocation };
		}

		public void AddUserControl(UserControl userControlToShow, UserControl userControlToPrint)
		{
			var data = (TwoUserControlsToPrint)this.encapsulatedData;
			data.ToShow = userControlToShow;
			data.ToPrint = userControlToPrint;
			this.printableSection.WrapUserControl(data);
		}

		private class TwoUserControlsToPrint : IEncapsulatesDataToBePrinted
		{
			public UIElement ToShow { get; set; }
			public UIElement ToPrint { get; set; }
			public string Title { get; set; }
			public string FileName { get; set; }
			public string CompanyString { get; set; }
			public string CompanyLogoLocation { get; set; }

			public UIElement GetUIElementToPrint(bool print)
			{
				return print ? ToPrint : ToShow;
			}
		}
	}
}
