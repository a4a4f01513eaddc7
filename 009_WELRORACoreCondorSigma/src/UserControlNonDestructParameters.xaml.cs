using System.Windows.Controls;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlNonDestructParameters.xaml
	/// </summary>
	public partial class UserControlNonDestructParameters : UserControl
	{
		/// <summary>
		/// This control has no logic of its own; everything comes from the XAML layout.
		/// </summary>
		public UserControlNonDestructParameters()
		{
			InitializeComponent();
		}
	}
}
