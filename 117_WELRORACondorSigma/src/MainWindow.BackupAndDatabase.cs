/*
 * Backs up the machine's configuration to a folder the user picks, and handles the main window's
 * database, login, shutdown and error commands. A backup click calls Backup, which asks for a
 * target folder, adds a time-stamped subfolder and runs MkSystemBackup on a thread-pool thread;
 * MkSystemBackup writes a report, then copies config files, folders, database exports, tester,
 * tweezer, camera, log and peripheral data under a "PC" subfolder. Database creation first calls
 * SelectDataSource, which sets _repository.IsLocalDb and _repository.DataContext, and then
 * CreateDatabase, which restarts the application on success. Update and populate run the
 * repository call inside a modal wait window and then queue a UI refresh. Resetting the connection
 * string rewrites the exe config and restarts.
 */
using System;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.VideoRecorder;
using WELRORA.CoreCondorSigma;
using WELRORA.DatabaseFunctionality;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.Mock.Stacklight;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.MainExceptionHandler;
using WELRORA.NuGet.MainLogger;
using WELRORA.NuGet.SerializationService;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma.Helper;
using WELRORA.SPCDatabase;
using WELRORA.SPCDatabase.Extensions;
using WELRORA.SPCDatabase.ViewModels;
using WELRORA.SPCDatabase.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.AutoFocus.Models;
using WELRORA.CondorSigma.Properties;
using Settings = WELRORA.CondorSigma.Properties.Settings;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Utils = WELRORA.UtilsManaged.Utils;
using Utils45 = WELRORA.UtilsManaged45.Utils45;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public sealed partial class MainWindow : ICalibrationPropertiesProvider, IKnownModuleEPTStatus, IWindowWithRemoteControlIndication
	{
		#region BackupMethods

		/// <summary>
		/// Most sections sit in their own try/catch that passes the exception to
		/// Utils.HandleException, so one failing section does not stop the later ones. The report,
		/// the tweezer loop, peripheral folder creation and the leadframe file list have no catch
		/// of their own, so an exception there leaves this method and goes to the caller. It runs
		/// on a thread-pool thread started by Backup.
		/// </summary>
		private void MkSystemBackup(string destinationDirectory, bool backupDatabase)
		{
			// Everything except the report is written below this "PC" folder, so it is created
			// before any copy or subfolder targets it.
			var destinationDirectoryPcConfig = Path.Combine(destinationDirectory, "PC");
			Utils.CreateDirectories(destinationDirectoryPcConfig);

			// report
			GenerateReportFile(Path.Combine(destinationDirectory, "configurationReport.html"));

			// application configuration
			Utils.CopyToDirectory(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, destinationDirectoryPcConfig);
			// PerUserRoamingAndLocal gives the path of the local per-user settings file, so
			// user-scoped settings are copied next to the application config.
			Utils.CopyToDirectory(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath, destinationDirectoryPcConfig);
			// Optional files: a missing one is skipped through File.Exists, and each copy has its
			// own try, so one failed copy does not skip the rest.
			foreach (var pcConfigFile in new[]{
				MachineParameters.ConfigFile,
				Path.Combine(Utils.BaseDir, "dbEditMethods.xml"),
				Path.Combine(Utils.BaseDir, "dbEditUserGroups.xml"),
				Path.Combine(Utils.BaseDir, "dbEditUsers.xml"),
				Path.Combine(Utils.BaseDir, "dbSPCExportDefinitions.xml"),
				Path.Combine(Utils.BaseDir, "ErrorOverrides.xml"),
				Path.Combine(Utils.BaseDir, "GradingRunSettings.xml"),
				Path.Combine(Utils.BaseDir, "TriggerByCallingExternalApplication.xml")
			})
			{
				try
				{
					if (File.Exists(pcConfigFile)) Utils.CopyToDirectory(pcConfigFile, destinationDirectoryPcConfig);
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			}
			// Each existing folder is copied into a subfolder named after its last path segment.
			// For example, a source ending in "SecsGem" lands in PC\SecsGem. Two sources with the
			// same last segment end up in the same target folder.
			foreach (var pcConfigDir in new[]{
				MachineParameters.XYTableMapDataDir,
				MachineParameters.ResultcodeImagesDir,
				MachineParameters.ReportDir,
				MachineParameters.CalResultsDir,
				Path.Combine(Utils.BaseDir, "Cameras"),
				Path.Combine(Utils.BaseDir, "CameraCalibrationReports"),
				Path.Combine(Utils.BaseDir, "SecsGem"),
				MachineParameters.AutoPrintDir
			})
			{
				try
				{
					if (Directory.Exists(pcConfigDir))
					{
						var dir = pcConfigDir;
						// Path.GetFileName returns an empty string for a path that ends with a
						// separator, and the copy would then target the PC folder itself.
						var lastLevelDir = Path.GetFileName(dir);
						Utils.DirectoryCopy(dir, Path.Combine(destinationDirectoryPcConfig, lastLevelDir), true);
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			}


			var destinationDirectoryDatabaseConfig = Path.Combine(destinationDirectoryPcConfig, "Database");

			// methods, users, automation scripts
			try
			{
				// Only IOException is caught per method. Any other exception jumps to the outer
				// catch and skips the remaining methods, the users and the automation scripts.
				var dbBackupDir = Path.Combine(destinationDirectoryDatabaseConfig, "Methods");
				Utils.CreateDirectories(dbBackupDir);
				foreach (var item in _repository.GetAllMethodSettings())
					try
					{
						BaseMethod.SaveMethod(item, dbBackupDir);
					}
					catch (IOException ioe)
					{
						Utils.HandleException(ioe);
					}

				dbBackupDir = Path.Combine(destinationDirectoryDatabaseConfig, "Users");
				Utils.CreateDirectories(dbBackupDir);
				foreach (var item in _repository.GetAllUserSettings())
					try
					{
						// The file name comes from the user name made valid for the file system,
						// so two users whose names map to the same valid name write to the same
						// file.
						var destFile = Utils.mkValidFileName(item.Name) + ".xml";
						XmlUtils.XmlWriteWithTypeInfoFile(Path.Combine(dbBackupDir, destFile), "User", item);
					}
					catch (IOException ioe)
					{
						Utils.HandleException(ioe);
					}

				dbBackupDir = Path.Combine(destinationDirectoryDatabaseConfig, "Automation");
				Utils.CreateDirectories(dbBackupDir);
				// The repository may return null here, which the null check turns into an empty
				// Automation folder.
				var automationList = _repository.GetAllAutomations(null);
				if (automationList != null)
					foreach (var item in automationList)
						try
						{
							// D3 pads the number to at least three digits. For example, automation
							// 7 named "Load" gives "007_Load" plus the script extension. Numbers
							// of 1000 or more are written in full.
							var destFile = Path.Combine(dbBackupDir, $"{item.MACR_AutomationNr:D3}_" + Utils.mkValidFileName(item.MACR_AutomationName))
								+ AutomationHelper.extensionAutomationScript;
							// The export format follows the SaveAutomationIn515OrOlderFormat user
							// setting.
							_repository.ExportAutomation(destFile, item, AutomationModel.Entries.Automation.ImportExportPreparer, string.Empty, Settings.Default.SaveAutomationIn515OrOlderFormat);
						}
						catch (IOException ioe)
						{
							Utils.HandleException(ioe);
						}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}

			// the database itself
			if (backupDatabase)
			{
				try
				{
					// The database backup lands in PC\Database, beside the exported methods, users
					// and automation scripts.
					BackupDatabase(destinationDirectoryDatabaseConfig);
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			}

			// tester configuration
			try
			{
				// The tester folder is named "Sigma " plus the tester serial number made valid as
				// a file name.
				var testerConfigDir = Path.Combine(destinationDirectoryPcConfig, "Sigma " + Utils.mkValidFileName(Tester.SerialNumber));
				Utils.CreateDirectories(testerConfigDir);
				Tester.CompleteConfigurationBackup(testerConfigDir);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}

			// tweezers
			if (!Utils.IsNullOrEmpty(_tweezers))
			{
				var tweezersDestBackupDir = Path.Combine(destinationDirectoryPcConfig, "Tweezers");
				foreach (var tweezer in _tweezers)
					if (tweezer is ISupportsBackup itweezerSupportsBackup)
						itweezerSupportsBackup.BackupConfigToDirectory(tweezersDestBackupDir);
			}

			// Opened cameras save into PC\Cameras, the same folder the Cameras directory was
			// copied into above. These writes come after that copy.
			if (_cameraManagementService.GetOpenedCameras().Any())
			{
				var camerasDestBackupDir = Path.Combine(destinationDirectoryPcConfig, "Cameras");
				foreach (var camera in _cameraManagementService.GetOpenedCameras())
					try
					{
						camera.SaveSettings(camerasDestBackupDir);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
			}

			Utils.CopyCurrentLogFile(destinationDirectoryPcConfig);

			// The property is read once into a local. Distinct then removes repeated entries by
			// default equality, so the same peripheral is not backed up twice.
			var peripherals = Peripherals;
			if (peripherals != null)
			{
				peripherals = peripherals.Distinct().ToList();
				foreach (var peripheral in peripherals)
				{
					// The folder is Peripherals\<Name>, plus "_" and the serial number when one is
					// exposed. For example, "Loader" with serial "A12" gives
					// Peripherals\Loader_A12. Peripherals with equal names and no serial share one
					// folder.
					var peripheralBackupDir = Path.Combine(destinationDirectoryPcConfig, "Peripherals", peripheral.Name);
					if (peripheral is IHasSerialNumber hasSn)
						peripheralBackupDir += "_" + Utils.mkValidFileName(hasSn.SerialNumber);
					Directory.CreateDirectory(peripheralBackupDir);

					// A peripheral can implement several backup interfaces. Each one it supports
					// runs in turn, and each sits in its own try so one failure does not block the
					// others.
					if (peripheral is IBackup iSupportsBackup)
					{
						try
						{
							// new style
							var configuration = iSupportsBackup.GetConfiguration();
							var configurationBackupPath = Path.Combine(peripheralBackupDir, "config.xml");
							Utils.ReportProgress("Backing up configuration to '" + configurationBackupPath + "'");
							// The configuration bytes are written exactly as returned, under the
							// fixed name config.xml.
							File.WriteAllBytes(configurationBackupPath, configuration);
							Utils.ReportProgress("Backed up configuration to '" + configurationBackupPath + "'");
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
					}

					if (peripheral is IBackupFirmware iFirmwareBackup)
					{
						try
						{
							// saving firmware files, if a feature is supported 
							foreach (var firmwareFile in iFirmwareBackup.GetFirmware())
							{
								var firmwareFileData = firmwareFile.Bytes;
								var firmwareBackupPath = Path.Combine(peripheralBackupDir, firmwareFile.Name);
								Utils.ReportProgress("Backing up firmware to '" + firmwareBackupPath + "'");
								File.WriteAllBytes(firmwareBackupPath, firmwareFileData);
								Utils.ReportProgress("Backed up firmware to '" + firmwareBackupPath + "'");
							}
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
					}

					// old style
					if (peripheral is ISupportsBackup iISupportsBackup)
					{
						try
						{
							// The peripheral writes its own files into its folder here,
							// independent of the config.xml and firmware steps above.
							iISupportsBackup.BackupConfigToDirectory(peripheralBackupDir);
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex);
						}
					}

					// Both interfaces are required. The file list comes from the tester's
					// leadframe loader, and it is fetched outside the per-file try, so a failed
					// cast or call there ends the whole backup.
					if (peripheral is IStoreFiles iStoreFiles && peripheral is ILeadframeLoader)
					{
						foreach (var fileName in ((IServicesForAutomation)Tester).LeadframeLoader.GetConfigFilesLeadFrameLoader())
						{
							try
							{
								var fileData = iStoreFiles.ReadAllBytes(fileName);
								var destinationPath = Path.Combine(peripheralBackupDir, fileName);
								File.WriteAllBytes(destinationPath, fileData);
								Trace.WriteLine("Backed up '" + fileName + "' to '" + destinationPath + "'");
							}
							catch (Exception ex)
							{
								Utils.HandleException(ex);
							}
						}
					}
				}
			}
		}

		private void RestoreFromSystemBackup()
		{
			throw new NotImplementedException(
				"Restore tester configuration, RMU configuration and sensor configuration individually, from the service screen");
		}

		#endregion

		#region

		/// <summary>
		/// Validation failures throw DatabaseCreationException before anything is created. The
		/// causes are a cancelled or empty folder choice, a folder that does not exist, and a drive
		/// root such as "C:\", whose DirectoryInfo.Parent is null. The click handler's catch
		/// handles these.
		/// </summary>
		private void CreateDatabase(string dataSource)
		{
			Utils45.LogFunctionCall(this);
			var databaseDirectory = Utils.FolderBrowserDialog(this);
			if (string.IsNullOrEmpty(databaseDirectory))
				throw new DatabaseCreationException("The database path is not selected. The database can not be created");
			if (!Directory.Exists(databaseDirectory))
				throw new DatabaseCreationException("The directory '" + databaseDirectory + "' does not exists");
			var asDi = new DirectoryInfo(databaseDirectory);
			if (asDi.Parent == null)
				throw new DatabaseCreationException(
					"The database path can not be a root directory. Make sure to select a subdirectory or create a new directory and select this");
			// The token source is handed to the wait window, while the repository call itself
			// receives CancellationToken.None.
			using (var cancellationTokenSource = new CancellationTokenSource())
			{
				var pleaseWaitWindow = new WindowModalPleaseWait(this, "Please wait while the database is being created",
																 cancellationTokenSource);
				var dbCreationResult = false;
				pleaseWaitWindow.doAction(() =>
										  {
											  Utils45.LogStartBackgroundTask(this, "Create database", "CreateDatabase");
											  try
											  {
												  dbCreationResult = _repository.CreateDatabase(databaseDirectory, dataSource, CancellationToken.None);
											  }
											  catch (Exception ex)
											  {
												  //Throwing the exceptions directly resulted in the thrown exception not being caught.
												  Utils.HandleException(ex);
												  Utils.ReportError(new DatabaseCreationException("The database could not be created", ex));
											  }
										  });
				// Only a true result from the repository leads to a restart. An exception leaves
				// the flag false, so the application keeps running after the error is reported.
				if (dbCreationResult)
					RestartApplication();
			}
		}


		/// <summary>
		/// The repository update runs inside the wait window's action. RefreshOverView and
		/// SetDatabaseButtons are queued through QueueInvoke to run on the window's dispatcher. The
		/// outer and inner actions each catch their own exceptions, so a refresh failure does not
		/// count as an update failure.
		/// </summary>
		private void UpdateCurrentDatabase()
		{
			Utils45.LogFunctionCall(this);
			new WindowModalPleaseWait(this,
									  "Please wait while the database is being updated",
									  (Action)null)
				.doAction(() =>
									  {
										  Utils45.LogStartBackgroundTask(this, "Update database", "UpdateCurrentDatabase");
										  try
										  {
											  Utils.ReportProgress("Updating the database...");
											  _repository.UpdateDatabase(true);
											  this.QueueInvoke(() =>
															   {
																   try
																   {
																	   RefreshOverView();
																	   SetDatabaseButtons();
																   }
																   catch (Exception ex)
																   {
																	   Utils.HandleException(ex);
																   }
															   });
										  }
										  catch (Exception ex)
										  {
											  Utils.HandleException(ex);
										  }
									  });
		}

		private void PopulateCurrentDatabase()
		{
			Utils45.LogFunctionCall(this);
			new WindowModalPleaseWait(this,
									  "Please wait while the database is being populated",
									  (Action)null)
				.doAction(() =>
									  {
										  Utils45.LogStartBackgroundTask(this, "Populate database", "PopulateCurrentDatabase");
										  try
										  {
											  // Sample methods are generated from MethodTypesList
											  // and stored together with the tester and the
											  // result-code image folder. The UI is then refreshed
											  // the same way as after an update.
											  var methods = ExampleData.GenerateSampleMethods(MethodTypesList);
											  _repository.PopulateDatabase(Tester, methods, MachineParameters.ResultcodeImagesDir);
											  this.QueueInvoke(() =>
															   {
																   try
																   {
																	   RefreshOverView();
																	   SetDatabaseButtons();
																   }
																   catch (Exception ex)
																   {
																	   Utils.HandleException(ex);
																   }
															   });
										  }
										  catch (Exception ex)
										  {
											  Utils.HandleException(ex);
										  }
									  });
		}
		#endregion

        #region MCS buttons

		private void ExecuteMainLogin_Click(object sender, ExecutedRoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				var loginWindow = new WindowLogonUser(this);
				loginWindow.ShowDialog();
				// A logon can change the current user held by MachineParameters, so
				// PropertyChanged is raised for it to make bindings read it again.
				OnPropertyChanged(nameof(CondorSigma.MachineParameters));
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void ExecuteShutdown_Click(object sender, ExecutedRoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// This order matters: the startup option is decided first, export types are
				// disposed next, then camera, light, service and focus settings are saved, and
				// only then is the window closed.
				if (IsWELRORAUser)
				{
					// A WELRORA user is asked whether to keep the start-as-WELRORA option; any
					// other user always has it cleared on shutdown.
					if (MachineParameters.StartupAsWelroraUser && MessageBoxResult.No == Utils.MessageBoxImpl.MessageBoxShow(this, WELRORA.CondorSigma.Resources.Start_as_WELRORA_user_option_is_enabled_Do_you_want_to_keep_this_setting, WELRORA.CondorSigma.Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Question))
						MachineParameters.StartupAsWelroraUser = false;
				}
				else
				{
					MachineParameters.StartupAsWelroraUser = false;
				}
				
				// AvailableExportTypes contain Excel_15 types too, those need to be closed
				var availableExportTypes = MachineParameters.AvailableExportTypes;
				// Only export types that implement IDisposable are disposed. The others are left
				// as they are.
				if (availableExportTypes != null)
					foreach (var exportType in availableExportTypes)
					    (exportType as IDisposable)?.Dispose();
				
				// CameraExtensions settings need to be persisted
				if(_cameraManagementService.GetOpenedCameras().Any())
					CameraExtensions.SaveCameraExtensionSettings(Path.Combine(_camerasFolderName,CameraExtensionSettingsFileName));
				// Camera extension settings are saved only when a camera is open. The three
				// camera-service saves and the focus settings run in every case.
				_cameraManagementService.SaveIndividualCameraSettings();
				_cameraManagementService.SaveIndividualLightSettings();
                _cameraManagementService.SaveSettings();
                SaveCameraFocusSettings();
				Close();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
				// If any shutdown step throws, the error is handled and the application is shut
				// down anyway, so the remaining saves are skipped but the exit still happens.
				Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// The folder is created even when nothing is saved. The null-conditional calls skip saving
		/// when Tester or its CameraFocusService is null.
		/// </summary>
		private void SaveCameraFocusSettings()
		{
			if (!Directory.Exists(_autoFocusFolderName))
				Directory.CreateDirectory(_autoFocusFolderName);
            
			var preferencePath = Path.Combine(_autoFocusFolderName, "settings.json");
			var algorithmSettingsPath = Path.Combine(_autoFocusFolderName, FocusAlgorithmSettingsFile);

			Tester?.CameraFocusService?.SaveFocusSettings(preferencePath,
				                                          algorithmSettingsPath);
		}

		private void ExecuteViewError_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Nothing happens unless the sender is a ListView whose selected item is a
				// BaseError.
				if (sender is ListView listView)
				{
					if (listView.SelectedItem is BaseError baseError) baseError.MessageBoxShow(this);
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void ExecuteHelpAbout_Click(object sender, ExecutedRoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			new AboutBox(Assembly.GetEntryAssembly())
			{
				Owner = this
			}
			.ShowDialog();
		}

		private void ExecuteHelp_Click(object sender, ExecutedRoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
		}

		private void BtnErrorResolve_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);

			try
			{
				var user = MachineParameters.CurrentUser;
				// A missing user counts as lacking privileges. Any level ordered below Supervisor
				// in EnOperatorLevel is refused with a message, and nothing is resolved.
				if (user == null || user.OperatorLevel < EnOperatorLevel.Supervisor)
				{
					Utils.MessageBoxImpl.MessageBoxFail(this,
						WELRORA.CondorSigma.Resources.Resolving_errors_requires_a_user_with_supervisor_privileges);
					return;
				}

				// The cast throws InvalidCastException if the sender is not a Button, and the
				// catch below handles it.
				if (((Button) sender).DataContext is BaseError currentError)
				{
					currentError.Resolve(this);
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		#endregion

		#region Database

		private void RestartApplication()
		{
			_dialogService.ShowConfirmationMessageBox("Restarting...",
				$"To apply the changes you need to restart the application.{Environment.NewLine}Press Ok to shut down and restart the application.");
			// The process ends with exit code 0 once the message returns, whatever the user
			// answered. Environment.Exit does not run the window's normal close sequence.
			Environment.Exit(0);
		}

		/// <summary>
		/// Returns the chosen data source name, or null when the dialog is cancelled, nothing is
		/// chosen, or an exception occurs. On success it replaces _repository.DataContext and sets
		/// IsLocalDb, which CreateDatabase relies on.
		/// </summary>
		private string SelectDataSource()
		{
			try
			{
				var viewModel = new ViewModelSelectDataSource();
				Window window = new ViewWindowSelectDataSource(viewModel);
				window.Owner = this;
				if (window.ShowDialog() ?? false)
				{
					if (!string.IsNullOrEmpty(viewModel.Selected))
					{
						var selectedDataSource = viewModel.Selected;
						if (!string.IsNullOrEmpty(selectedDataSource))
						{
							var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
							                                 {
								                                 DataSource = selectedDataSource
							                                 };

							// LocalDB sources get integrated security. For other sources only the
							// server name is set, with no catalog and no credentials.
							if (selectedDataSource.IsLocalDb())
							{
								_repository.IsLocalDb = true;
								sqlConnectionStringBuilder.IntegratedSecurity = true;
							}
							else
								_repository.IsLocalDb = false;

							// The SQL connection string is turned into an Entity Framework
							// connection string by the ToEntityConnectionString extension before
							// the context is built.
							_repository.DataContext = new SPCDatabaseEntities(
																			  new EntityConnection(
																				  sqlConnectionStringBuilder
																					  .ToString()
																					  .ToEntityConnectionString()));
						}

						return selectedDataSource;
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}

			return null;
		}
		#endregion

		#region Databasse buttons

		private void ButtonCreateDatabase_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				var dataSource = SelectDataSource();
				// A null result from SelectDataSource means cancelled or failed, so no creation is
				// attempted.
				if (dataSource != null) CreateDatabase(dataSource);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void ButtonUpdateDatabase_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				UpdateCurrentDatabase();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void ButtonPopulateDatabase_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				PopulateCurrentDatabase();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void ButtonDeleteDatabase_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Only a Yes answer proceeds. The database is deleted, then the folders tied to it
				// are cleaned, the user is told, and the window closes with _skipConfirmClose set
				// beforehand.
				if (Utils.MessageBoxImpl.MessageBoxShow(this, "The database will be deleted. All measurement data, method data and user data will be gone. Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					_repository.DeleteDatabase();
					MachineParameters.CleanDirectoriesAssociatedWithDatabase();
					Utils.MessageBoxImpl.MessageBoxShow(this, "Database deleted. Application will shut down.", false);
					_skipConfirmClose = true;
					Close();
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		#endregion

		#region DatabaseConnectionString

		private void ButtonDatabaseConnectionSettings_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				EditConnectionString(null);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void buttonResetDatabaseConnection_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{

				ResetConnectionString();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		/// <summary>
		/// Writes a fixed default connection string into the "SPCDatabaseEntities" entry. It points
		/// to the local SQLEXPRESS instance with the SPCDatabase catalog, integrated security and
		/// multiple active result sets. It then saves, reloads the section and restarts. If that
		/// entry is missing, the indexer returns null and the assignment throws, which the click
		/// handler catches.
		/// </summary>
		private void ResetConnectionString()
		{
			var connectionStringBuilder = new SqlConnectionStringBuilder
			                              {
				                              DataSource = ".\\SQLEXPRESS",
				                              InitialCatalog = "SPCDatabase",
				                              IntegratedSecurity = true,
				                              MultipleActiveResultSets = true
			                              };

			// ConfigurationUserLevel.None opens the application's exe config, not a per-user file.
			var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

			var settings = (ConnectionStringsSection) configFile.GetSection("connectionStrings");

			settings.ConnectionStrings["SPCDatabaseEntities"].ConnectionString = connectionStringBuilder.ToString()
																										.ToEntityConnectionString();
			configFile.Save();
			// RefreshSection makes ConfigurationManager read the saved section again instead of
			// its cached copy.
			ConfigurationManager.RefreshSection("connectionStrings");
			RestartApplication();
		}

		#endregion

		#region Backup

		/// <summary>
		/// An async void handler cannot pass exceptions to its caller, so every failure is caught
		/// and reported here. Because of ConfigureAwait(false), the catch may run on a thread-pool
		/// thread.
		/// </summary>
		private async void BtnConfigurationBackupComplete_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				await Backup(true).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
				Utils.ReportError(new CondorSigmaException("Backing-up system files failed", ApplicationErrors.BackingUpSystemFilesFailed, ex));
			}
		}

		private async void miConfigurationBackupWithoutDatabase_Click(
			object sender,
			RoutedEventArgs e)
		{
			try
			{
				// Same as the complete backup, except that includeDatabase is false, so
				// MkSystemBackup skips BackupDatabase.
				await Backup(false).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
				Utils.ReportError(new CondorSigmaException("Backing-up system files failed", ApplicationErrors.BackingUpSystemFilesFailed, ex));
			}
		}

        /// <summary>
        /// The dialog opens at the last backup folder if that folder still exists, and the new
        /// choice is stored in Settings.Default.LastBackupDirectory. Each backup goes into its own
        /// subfolder stamped with the current time, and MkSystemBackup runs through Task.Run off
        /// the UI thread. A cancelled dialog does nothing.
        /// </summary>
        private async Task Backup(bool includeDatabase)
		{
			using(var fd = new System.Windows.Forms.FolderBrowserDialog())
			{
				if (Directory.Exists(Settings.Default.LastBackupDirectory))
				{
					fd.SelectedPath = Settings.Default.LastBackupDirectory;
				}
				if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					var directory = fd.SelectedPath;
					Settings.Default.LastBackupDirectory = fd.SelectedPath;
					directory = Path.Combine(directory, "WELRORA backup " + Utils.FormatDateTimeForFileName(DateTime.Now));
					await Task.Run(() =>
					{
						Utils45.LogStartBackgroundTask(null, "Backup");
						MkSystemBackup(directory, includeDatabase);
						Utils.ReportProgress("Backed-up system files to '" + directory + "'");
					}).ConfigureAwait(false);
				}
			}
		}

        private void BtnCompleteConfigurationRestore_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// The folder dialog starts at the last backup folder when it exists, and the
				// choice is remembered the same way as in Backup.
				using(var fd = new System.Windows.Forms.FolderBrowserDialog())
				{
					if (Directory.Exists(Settings.Default.LastBackupDirectory))
					{
						fd.SelectedPath = Settings.Default.LastBackupDirectory;
					}
					if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						var directory = fd.SelectedPath;
						Settings.Default.LastBackupDirectory = fd.SelectedPath;
						new WindowModalPleaseWait(this,
							"Restoring",
							(Action)null)
							.doAction(() =>
							{
								try
								{
									RestoreFromSystemBackup();
								}
								catch (Exception ex)
								{
									// The error names the chosen directory and is reported with
									// the RestoreSystemFilesFailed code.
									Utils.ReportError(new CondorSigmaException(
										                  "Restore system files from '" + directory + "' failed",
										                  ApplicationErrors.RestoreSystemFilesFailed, ex));
								}
							});
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		#endregion
	}
}
