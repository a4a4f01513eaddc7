/*
 * Code-behind that wires a PMU's data, ADC and head into its child controls.
 */
namespace WELRORA.CondorDevices
{
	using System.Windows.Controls;

	public partial class UserControlPMU : UserControl
	{
		public UserControlPMU(PMU mu, WELRORA.Lib.MachineParameters machineParameters)
		{
			this.InitializeComponent();

			// With a null unit the child controls stay unlinked, but machine parameters are still
			// set.
			if (mu != null)
			{
				this.DataContext = mu;
			    this.userControlAdc.Adc              = mu.iAdc;
			    this.userControlBaseMU.Mu    = mu;
			    this.userControlBaseMU.Head = mu.iHead;
			}

		    this.userControlAdc.MachineParameters = machineParameters;
		}
	}
}
