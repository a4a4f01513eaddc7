/*
 * Starts a WPF application. Main reads the command line for a service flag and two optional
 * data-directory overrides, then builds App and runs it. The App constructor hooks exception
 * handlers, upgrades stored user settings when flagged, merges two resource dictionaries in order,
 * applies the directory overrides to the default settings and shows the main window. Startup
 * failures go to Utils.HandleException and are not rethrown.
 */
using System;
using WELRORA.UtilsManaged;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;


namespace WELRORA.solbenix
{
	public class App : Application
	{
		public App(bool service, string invariantDataDirectory, string variantDataDirectory)
		{
			Trace.WriteLine("App(service=" + service + ", invariantDataDirectory='" + invariantDataDirectory + "', variantDataDirectory='" + variantDataDirectory + "')");

			// Handle all exceptions that can be handled.
			DispatcherUnhandledException += delegate(object s, DispatcherUnhandledExceptionEventArgs e)
			{
				var exception = e.Exception;
				Utils.HandleException(exception, false);
				MessageBox.Show(exception.ToString());
				// Marking the exception handled keeps the dispatcher running after the message box
				// instead of ending the application.
				e.Handled = true;
			};

			// Handle all unhandled exception that cannot (should not) be ignored.
			AppDomain.CurrentDomain.UnhandledException += delegate(object s, UnhandledExceptionEventArgs e)
			{
				// No Handled flag exists at this level, so the process can still terminate after
				// this reports the exception.
				var exception = e.ExceptionObject as Exception;
				Utils.HandleException(exception, false);
				MessageBox.Show(exception.ToString());
			};

			Exit += delegate(object s, ExitEventArgs e)
			{
				Trace.WriteLine(Utils.Timestamp + " Application Exit");
				// Flushing pushes trace output written so far to its listeners before the process
				// ends.
				Trace.Flush();
			};

			try
			{
				// Load application settings. 
				UpgradeUserSettings();

				// Explicitly load WPF resource dictionaries.
				// The order is important because later definitions override earlier ones.
				foreach (var source in new[]
				         {
					         "/WELRORA.Wpf.StyleLibrary;component/ResourceDictionary.xaml",
					         "/WELRORA.UtilsManaged;component/Dictionary.xaml"
				         })
				{
					// Each dictionary loads in its own try, so one that fails is reported and the
					// other is still merged.
					try
					{
						var resourceDictionary = new ResourceDictionary();
						resourceDictionary.Source = new Uri(source, UriKind.RelativeOrAbsolute);
						Resources.MergedDictionaries.Add(resourceDictionary);
					}
					catch (Exception e)
					{
						Utils.HandleException(e, false);
					}
				}

				var settings = solbenix.Properties.Settings.Default;

				// An override replaces the stored value only when non-empty, and it is not saved
				// here.
				if (!string.IsNullOrEmpty(invariantDataDirectory))
				{
					settings.InvariantDataDirectory = invariantDataDirectory;
				}
				if (!string.IsNullOrEmpty(variantDataDirectory))
				{
					settings.VariantDataDirectory = variantDataDirectory;
				}

				var window = new MainWindow(service);
				window.Show();
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
		}


		private static void UpgradeUserSettings()
		{
			var settings = solbenix.Properties.Settings.Default;
			// Clearing the flag and saving makes Upgrade run once rather than on every start.
			if (settings.UpgradeSettings)
			{
				settings.Upgrade();
				settings.UpgradeSettings = false;
				settings.Save();
			}
		}


		[STAThread]
		static void Main()
		{
			try
			{
				Utils.SetupLoggingWithCleaning();

				var service = false;
				string invariantDataDirectory = null;
				string variantDataDirectory = null;

				var arguments = Environment.GetCommandLineArgs();
				var quotes = new[]
				             {
					             '"', '\''
				             };

				// Index 0 holds the executable path, so scanning starts at 1.
				for (var i = 1; i < arguments.Length; i++)
				{
					var argument = arguments[i];

					if (argument.ToLowerInvariant() == "-service")
					{
						service = true;
					}
					else if (argument.Contains("-invariantDataDirectory="))
					{
						// 24 is the length of "-invariantDataDirectory=". For example,
						// "-invariantDataDirectory='C:\d'" gives "'C:\d'", whose leading quote
						// causes the first and last characters to be dropped, leaving "C:\d".
						var substring = argument.Substring(24);
						if (!string.IsNullOrEmpty(substring))
						{
							if (Utils.IsElementOf(quotes, substring[0])) invariantDataDirectory = substring.Substring(1, substring.Length - 2);
							else invariantDataDirectory = substring;
						}
					}
					else if (argument.Contains("-variantDataDirectory="))
					{
						// 22 is the length of "-variantDataDirectory=", and quotes are stripped
						// the same way.
						var substring = argument.Substring(22);
						if (!string.IsNullOrEmpty(substring))
						{
							if (Utils.IsElementOf(quotes, substring[0])) variantDataDirectory = substring.Substring(1, substring.Length - 2);
							else variantDataDirectory = substring;
						}
					}
				}

				var app = new App(service, invariantDataDirectory, variantDataDirectory);
				// Run blocks until the application exits.
				app.Run();
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
			finally
			{
				Trace.WriteLine("Graceful exit");
			}
		}
	}
}
