using System.Windows;
using System.Windows.Controls;

namespace WELRORA.WafermapBitmapManipulation
{
	/// <summary>
	/// Interaction logic for UserControl1.xaml
	/// </summary>
	public partial class UserControl1 : UserControl
	{
		/// <summary>
		/// The control holds only an empty Grid.
		/// </summary>
		public UserControl1()
		{
			InitializeComponent();
		}
	}
}
