/*
 * Declares the main window's routed UI commands for About, viewing the log, viewing errors, login
 * and shutdown. Each has a localized display text, a name and MainWindow as its owner type, and
 * each is held in a static field shared by every binding.
 */
using System.Windows.Input;

namespace WELRORA.CondorSigma
{
	internal class Commands
	{
		public static readonly RoutedUICommand HelpAbout = new RoutedUICommand(Resources.About, "About", typeof(MainWindow));
		public static readonly RoutedUICommand ViewLogfile = new RoutedUICommand(Resources.View_logfile, "ViewLogfile", typeof(MainWindow));
		public static readonly RoutedUICommand ViewError = new RoutedUICommand(Resources.View, "ViewError", typeof(MainWindow));
		public static readonly RoutedUICommand MainLogin = new RoutedUICommand(Resources.Login, "MainLogin", typeof(MainWindow));
		public static readonly RoutedUICommand Shutdown = new RoutedUICommand(Resources.Shutdown, "Shutdown", typeof(MainWindow));

		public Commands()
		{
		}
	}
}
