/*
 * Starts the WPF process. The constructor first hooks handlers for dispatcher, AppDomain and
 * unobserved task exceptions. It then sets up logging, upgrades user settings, backs up the app
 * config and, if configured, kills other running instances. On exit it disposes the machine
 * parameters held by the Context singleton and flushes the trace. UpgradeUserSettings sets the
 * static JustBeenUpdated flag when it migrated settings, so other code can check it after
 * construction. OnStartup sets the data grid library's license before base startup runs.
 */
#define TRACE

using System;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Threading.Tasks;
using Xceed.Wpf.DataGrid;
using WELRORA.CondorSigma.Properties;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.PluggableDeviceFactory;
using System.Windows;
using System.Windows.Threading;
using ConfigurationException = WELRORA.UtilsManaged.ConfigurationException;

namespace WELRORA.CondorSigma
{

	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		#region Members

		/// <summary>
		/// Set to true only by UpgradeUserSettings, after user settings were migrated and saved.
		/// </summary>
		public static bool JustBeenUpdated = false;

		/// <summary>The machine parameters of the process context.</summary>
		public static MachineParameters MachineParameters => (MachineParameters)Context.GetInstance().MachineParameters;

		#endregion
		#region Constructors

		private App()
		{
			// These handlers are registered before the setup steps below, so exceptions from the
			// UI thread, other threads or unobserved tasks all reach Utils.HandleException.
			DispatcherUnhandledException += (s, e) =>
			{
				Trace.WriteLine("Application.DispatcherUnhandledException");
				Utils.HandleException(e.Exception);
				Trace.Flush();
			};
			AppDomain.CurrentDomain.UnhandledException += (s, e) =>
			{
				Trace.WriteLine("CurrentDomain.UnhandledException");
				Exception exception = e.ExceptionObject as Exception;
				// Disposed-object and IO exceptions are both reported as the tester being
				// disconnected; only other exceptions get the raw message box.
				if (exception is ObjectDisposedException)
				{
					Utils.ReportError(new PowerLostException("Tester disconnected", exception));
				}
				else if (exception is IOException)
				{
					Utils.ReportError(new PowerLostException("Tester disconnected", exception));
				}
				else
				{
					Utils.HandleException(exception);
					try
					{
						// Showing the message box can itself fail, so that failure is handled
						// separately and the trace flush below still happens.
						System.Windows.MessageBox.Show(e.ExceptionObject.ToString(), "unhandled exception");
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				}

				Trace.Flush();
			};
			TaskScheduler.UnobservedTaskException += (s, e) =>
			{
				Utils.HandleException(e.Exception);
				// SetObserved keeps the exception from being treated as unobserved once it has
				// been logged.
				e.SetObserved();
			};

			Current.Exit += (s, e) =>
			{
				Utils45.LogStartBackgroundTask(this);
				Utils.SafeDispose(Context.GetInstance().MachineParameters as IDisposable);
				Trace.WriteLine(Utils.Timestamp + " Application Exit");
				Trace.Flush();
			};

			// A failure here means the user configuration could not be read, so it is reported as
			// a corrupt configuration file flagged for a message box, and startup continues.
			try
			{
				Utils.SetupLogging();
			}
			catch (Exception exception)
			{
				System.Diagnostics.Trace.WriteLine(exception.Message);
				var ex = new ConfigurationException("The user configuration file is corrupt (" + exception.Message + ")", UtilsManagedApplicationErrors.ConfigurationFileIsCorrupt)
				{
					ShowInMessageBox = true,
				};
				Utils.ReportError(ex);
			}

			try
			{
				UpgradeUserSettings();
				// The backup is taken after the upgrade, into the AutomaticBackups folder under
				// the base directory, which is the same folder UpgradeUserSettings recovers from.
				Utils.SaveBackupCopyAppConfig(Path.Combine(Utils.BaseDir, "AutomaticBackups"));
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}

			if (Settings.Default.KillOtherInstances)
			{
				UtilsProcesses.KillOtherInstances();
			}

			Utils.trace_Launch = true;
			Utils.trace_Windiff = true;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Runs only while the UpgradeSettings flag is set; a successful Upgrade clears it. On the
		/// first ConfigurationErrorsException the corruption is reported and the file is recovered
		/// from AutomaticBackups before one retry; a second failure makes count 2 and is rethrown
		/// to the constructor's catch.
		/// </summary>
		private static void UpgradeUserSettings()
		{
			Settings settings = Settings.Default;
			if (settings.UpgradeSettings)
			{
				int count = 0;
				while (settings.UpgradeSettings)
				{
					try
					{
						settings.Upgrade();
						settings.UpgradeSettings = false;
					}
					catch (ConfigurationErrorsException x)
					{
						if (++count > 1)
						{
							throw;
						}
						var ex = new ConfigurationException("The user configuration file was corrupt (" + x.Message + "). Trying to recover", UtilsManagedApplicationErrors.ConfigurationFileIsCorrupt, x)
						{
							ShowInMessageBox = true,
						};
						Utils.ReportError(ex);
						Utils.RecoverFrom(x, Path.Combine(Utils.BaseDir, "AutomaticBackups"));
					}
				}

				// Enabled wafer loaders, or the barcode-to-automation-name lookup, switch on the
				// matching extension lookup flags; flags that are already true are never cleared
				// here.
				if (settings.WaferLoaderRorze || settings.WaferLoaderMinoVel)
				{
					settings.LookForExtensionsInWaferLoaders = true;
				}
				if (settings.LookForExtensionsInBarcodeToAutomationNameService)
				{
					settings.LookForExtensionsLookupRecipeName = true;
				}

				settings.Save();

				JustBeenUpdated = true;
			}
		}
		#endregion

		protected override void OnStartup(StartupEventArgs e)
		{
			Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";
			base.OnStartup(e);
		}
	}
}
