using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Win32;

using System.IO;
using System.Diagnostics;

using WELRORA.ByteDataStore;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;


namespace WELRORA.ImageStoreImpl
{
	public partial class UserControlEepromProgramming : UserControl
	{
		/// <summary>
		/// Default only; SetObjectAndStore replaces it.
		/// </summary>
		private string fileFilter = "Binary EEProm dump file (*.bin)|*.bin";
		private IXmlSerializableConfiguration objectToSerialize;
		private ImageStoreImpl imageStore = null;
		private string initialDirectory = null;

		public static readonly DependencyProperty UserRightsEvaluatorProperty = DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), typeof(UserControlEepromProgramming), new FrameworkPropertyMetadata(null));

		public IUserRightsEvaluator UserRightsEvaluator
		{
			get { return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty); }
			set { SetValue(UserRightsEvaluatorProperty, value); }
		}

		public UserControlEepromProgramming()
		{
			InitializeComponent();
		}

		public UserControlEepromProgramming(in IUserRightsEvaluator userRightsEvaluator) : this()
		{
			this.UserRightsEvaluator = userRightsEvaluator;
		}


		/// <summary>
		/// Must be called before any button is used. The handlers use imageStore and
		/// objectToSerialize without null checks, and automatic backups combine paths with
		/// initialDirectory.
		/// </summary>
		public void SetObjectAndStore(
			in IXmlSerializableConfiguration    objectToSerialize,
			in ImageStoreImpl imageStore,
			string fileFilter,
			string initialDirectory)
		{

			this.objectToSerialize = objectToSerialize;
			this.imageStore = imageStore;
			this.fileFilter = fileFilter;
			this.initialDirectory = initialDirectory;
		}

		/// <summary>
		/// Programs the datasource identified by this.objectToSerialize and this.store with the supplied bytes.
		/// </summary>
		/// <param name="bytes"></param>
		private void Program(byte[] bytes)
		{
			Trace.WriteLine(String.Format("Store {0} bytes", bytes.Length));
			int nrOfAttempts = 0;
			do
			{
				try
				{
					if (++nrOfAttempts > 1)
					{
						Trace.WriteLine(String.Format("Attempt no {0}", nrOfAttempts));
					}
					imageStore.Store(bytes);
				}
				catch (ByteDataStore.EepromVerificationException e)
				{
					if (nrOfAttempts >= 3)
					{
						throw; // last attempt failed, let the caller handle it
					}
					Utils.HandleException(e, false); // reports an error with a messagebox and continues
					continue; // try again
				}
				break;
			} while (nrOfAttempts < 3);
		}

		/// <summary>
		/// Writes this.objectToSerialize as bytes to the memory location specified by this.store
		/// Source for bytes is this.objectToSerialize.GetConfigAsBytes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnProgram_Click(object sender, RoutedEventArgs e)
		{
			string currentMethod = Utils45.GetNameOfCallingFunction(nameof(btnProgram_Click));
			Trace.WriteLine(String.Format("{0}('{1}')", currentMethod, imageStore.Name));
			
			// Modal window "Please wait" while programing Eeprom
			WindowModalPleaseWait pleaseWait = new WindowModalPleaseWait(Window.GetWindow(this), WELRORA.ImageStoreImpl.Resources.Please_wait_until_flashing_has_finished, null);

			// Memory contents are read and backed up before programming. A failed read or backup
			// is reported but does not stop the programming.
			pleaseWait.doAction(() =>
			{
				try
				{
					Utils45.LogStartBackgroundTask(this, string.Format("Program {0}", imageStore.Name), "btnProgram_Click");
					
					byte[] bytes;
					
					try
					{
						// Retrieve already makes up to three attempts of its own.
						byte[] bytes2 = imageStore.Retrieve(0);
						mkBackup(bytes2);
					}
					catch (Exception exception)
					{
						Utils.HandleException(exception, false); // reports an error with a messagebox and continues
					}
			 
					// What gets programmed comes from the current settings, not from the backup
					// just made.
					bytes = objectToSerialize.GetConfigAsBytes();
					Program(bytes);

				}
				catch (ApplicationException applicationException)
				{
					Utils.HandleException(new EepromException(
						String.Format("Error while programming {0}", imageStore.Name),
						ApplicationErrorsStorage.SeeInnerException, applicationException), false);
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception, false); // reports an error with a messagebox and continues
				}
			});

		}

		/// <summary>
		/// Makes a backup of the supplied bytes to $initialDirectory$/AutomaticBackups/{DateTimeSuffix}
		/// </summary>
		/// <param name="bytes"></param>
		private void mkBackup(byte[] bytes)
		{
			string fileName = objectToSerialize.SuggestFilename();
			fileName = Utils.InsertDateTime(fileName);
			string backupFolder = System.IO.Path.Combine(initialDirectory, "AutomaticBackups");
			Utils.CreateDirectories(backupFolder);
			string path = System.IO.Path.Combine(backupFolder, fileName);
			mkBackup(path, bytes);
		}


		/// <summary>
		/// Makes a backup by using the memory image provided by this.objectToSerialize
		/// </summary>
		/// <param name="path"></param>
		private void mkBackup(string path)
		{
			byte[] bytes = objectToSerialize.GetConfigAsBytes();
			mkBackup(path, bytes);
		}

		/// <summary>
		/// Makes a backup of the supplied bytes in file path
		/// </summary>
		/// <param name="path"></param>
		/// <param name="bytes"></param>
		private void mkBackup(string path, byte[] bytes)
		{
			Utils.ReportProgress(String.Format("Backing up '{0}' to file '{1}'", imageStore.Name, System.IO.Path.GetFileName(path)));
			// Overwrites any existing file at path.
			File.WriteAllBytes(path, bytes);
			Utils.ReportProgress(String.Format("'{0}' has been backed up to file '{1}'", imageStore.Name, System.IO.Path.GetFileName(path)));
		}
		
		/// <summary>
		/// Restores the memory content from a file. The file can be selected by the user through
		/// UI.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnRestore_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnRestore_Click");
			Utils45.GetNameOfCallingFunction(nameof(btnRestore_Click));
			Trace.WriteLine(imageStore.Name);

			string fileName = null;
			try
			{
				// Create OpenFileDialog 
				Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
				ofd.Filter = fileFilter; // 	Dump file
				ofd.InitialDirectory = initialDirectory;

				// Launch OpenFileDialog by calling ShowDialog method 
				Nullable<bool> result = ofd.ShowDialog();

				// Get the selected file name
				if (result == true) // not null and not false
				{
					fileName = ofd.FileName;
					if (File.Exists(fileName) == true)
					{
						WindowModalPleaseWait pleaseWait = new WindowModalPleaseWait(Window.GetWindow(this), WELRORA.ImageStoreImpl.Resources.Please_wait_until_flashing_has_finished, null);
						pleaseWait.doAction(() =>
						{
							try
							{
								Utils45.LogStartBackgroundTask(this, string.Format("Restoring {0}", imageStore.Name), "btnRestore_Click");
								
								Utils.ReportProgress(String.Format("Restoring '{0}' from file '{1}'", imageStore.Name, fileName));
								byte[] bytes = File.ReadAllBytes(fileName);
								// Memory is programmed before the settings are updated from the
								// same bytes. If Program throws, SetConfigFromBytes is skipped and
								// the settings stay as they were.
								Program(bytes);
								objectToSerialize.SetConfigFromBytes(bytes);
								Utils.ReportProgress(String.Format("Configuration of '{0}' has been restored from file '{1}'", imageStore.Name, fileName));
							}
							catch (ApplicationException applicationException)
							{
								Utils.HandleException(new EepromException(
									String.Format("Error while programming {0}", imageStore.Name),
									ApplicationErrorsStorage.SeeInnerException, applicationException), false);
							}
							catch (Exception exception)
							{
								Utils.HandleException(exception, false); // reports an error with a messagebox and continues
							}
						});
					}
               // Raised whenever a file was chosen, even if it does not exist.
               OnConfigHasChanged();
				}
			}
			catch (Exception exception)
			{
				// Covers failures of the dialog and of starting the wait window; errors inside the
				// action are handled there.
				Utils.ReportError(new EepromException(
					String.Format("Error while trying to restore '{0}'", fileName),
					ApplicationErrorsStorage.SeeInnerException, exception));
			}
		}


		#region Buttons
         
		/// <summary>
		/// Writes the current settings, not the memory contents, to the chosen file.
		/// </summary>
		private void btnBackup_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnBackup_Click");
			Trace.WriteLine(imageStore.Name);

			try
			{
				Microsoft.Win32.SaveFileDialog sfl = new Microsoft.Win32.SaveFileDialog();

				sfl.Filter = fileFilter; // 	Dump file
				sfl.FileName = objectToSerialize.SuggestFilename();
				sfl.InitialDirectory = initialDirectory;

				// Launch SaveFileDialog by calling ShowDialog method 
				Nullable<bool> result = sfl.ShowDialog();

				// Get the selected file name
				if (result == true) // not null and not false
				{
					try
					{
						mkBackup(sfl.FileName);
					}
					catch (Exception exception)
					{
						Utils.ReportError(new WELRORAApplicationException(
							String.Format("Backup {0} to '{1}' failed", imageStore.Name, sfl.FileName), exception));
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false); // reports an error with a messagebox and continues
			}
		}

		private async void btnClear_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnClear_Click");
			Utils45.GetNameOfCallingFunction(nameof(btnClear_Click));

			try
			{
				// No is the preselected answer; any result other than No goes on to erase.
				if (Utils.MessageBoxImpl.MessageBoxShow( Window.GetWindow(this), "This will erase the configuration for '" + imageStore.Name + "'. Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
				{
					return;
				}

				// await because Store/Retrieve takes a lot of time and must be executed asynchronously 
				await Task.Factory.StartNew(() =>
				{
					try
					{
						Utils45.LogStartBackgroundTask(this, string.Format("Clear '{0}'", imageStore.Name), "btnClear_Click");
					
						imageStore.Clear();
						Utils.ReportProgress(string.Format("'{0}' has been cleared", imageStore.Name));
						// Reached only if Clear did not throw, so the settings are kept when
						// clearing fails.
						objectToSerialize.SetConfigFromBytes(null);
                  			// Raised on the worker thread, so handlers must not touch WPF elements
                  			// directly.
                  			OnConfigHasChanged();
					}
					catch (ApplicationException applicationException)
					{
						Utils.HandleException(new EepromException(
							String.Format("Error while clearing '{0}'", imageStore.Name),
							ApplicationErrorsStorage.SeeInnerException, applicationException), false);
					}
					catch (Exception exception)
					{
						Utils.HandleException(exception, false); // reports an error with a messagebox and continues
					}

				}).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false); // reports an error with a messagebox and continues
			}

		}


		private async void btnTest_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnTest_Click");
			Utils45.GetNameOfCallingFunction(nameof(btnTest_Click));
			Trace.WriteLine(imageStore.Name);
			// await because Store/Retrieve takes a lot of time and must be executed asynchronously 
			try
			{
				// Exceptions from Test come back through await and are handled below.
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "imageStore.Test", "btnTest_Click");
					imageStore.Test();
				}
				).ConfigureAwait(false);
			}
			catch (ApplicationException applicationException)
			{
				Utils.HandleException(new EepromException(
					String.Format("Error while testing {0}", imageStore.Name),
					ApplicationErrorsStorage.SeeInnerException, applicationException), false);
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false); // reports an error with a messagebox and continues
			}
		}

		private async void btnViewDetails_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnViewDetails_Click");
			Utils45.GetNameOfCallingFunction(nameof(btnViewDetails_Click));
			Trace.WriteLine(imageStore.Name);
			
			// await because Store/Retrieve takes a lot of time and must be executed asynchronously 
			string fileName = Utils.GetTempFileName(".xml");
			try
			{
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "imageStore.Retrieve and WriteAllBytes", "btnViewDetails_Click");
					
					// The raw memory bytes are written under an .xml temp name and opened in
					// Notepad.
					byte[] bytes = imageStore.Retrieve();
					File.WriteAllBytes(fileName, bytes);
					Utils.Launch("notepad.exe", fileName, true, true, false);
				}).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false); // reports an error with a messagebox and continues
			}
			finally
			{
				// The temp file is deleted after success and failure alike.
				File.Delete(fileName);
			}
		}

		#endregion // Buttons

      public event EventHandler<ConfigHasChangedEventArgs> ConfigHasChanged;
      /// <summary>
      /// Exceptions thrown by handlers are reported here instead of reaching the caller.
      /// </summary>
      private void OnConfigHasChanged()
      {
          Utils45.LogFunctionCall(this, nameof(OnConfigHasChanged));
          try
          {
              ConfigHasChanged?.Invoke(this,  new ConfigHasChangedEventArgs());
          }
          catch (System.Exception e)
          {
              Utils.HandleException(e, false);
          }
      }
	}
}
