/*
 * Declares load and unload routed commands, owned by UserControlApplication, for its view to bind
 * to.
 */
using System.Windows.Input;

namespace WELRORA.CoreCondorSigmaSimulator
{
	class Commands
	{
		public Commands() {}

		public static readonly RoutedUICommand LoadApplication =
			new RoutedUICommand("Load Application", "LoadApplication", typeof(UserControlApplication));
		
		public static readonly RoutedUICommand UnloadApplication =
			new RoutedUICommand("Unload Application", "UnloadApplication", typeof(UserControlApplication));
		
	
	}
}
