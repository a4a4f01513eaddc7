using System.Windows.Controls;

namespace WELRORA.xuEye
{
	/// <summary>
	/// One dimmable light: its name and its calibration factor, editable in calibration mode.
	/// </summary>
	public partial class UserControlDimmableLight : UserControl
	{
		public UserControlDimmableLight(DimmableLight dimmableLight)
		{
			InitializeComponent();
			DataContext = dimmableLight;
		}
	}
}
