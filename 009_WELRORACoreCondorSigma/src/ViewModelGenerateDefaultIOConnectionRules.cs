/*
 * Declares a view-model class with no state and an empty parameterless constructor.
 */
using WELRORA.BridgeInterfaces;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WpfUtils = WELRORA.Wpf.ControlLibrary.WpfUtils;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
    public class ViewModelGenerateDefaultIOConnectionRules
	{
		public ViewModelGenerateDefaultIOConnectionRules()
		{

		}
	}
}
