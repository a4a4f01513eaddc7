/*
 * A WPF window that drives a periodic SQL export configured by a CondorSigmaExportSettings object,
 * which is loaded from and saved to an XML file and bound as the DataContext. One SqlConnection is
 * opened in the constructor and passed to every export and test query. A System.Timers.Timer calls
 * PerformExport on each tick, and the Run button calls it directly; the exportBusy flag makes a
 * call return early while another is still running. Start and Stop toggle the timer and swap the
 * visible buttons. The autoStart setting, saved on close, decides whether the timer starts at the
 * next launch.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaExport
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IDisposable
	{
		/// <summary>
		/// Created and opened once in the constructor, then shared by every export and test query
		/// for the window's lifetime.
		/// </summary>
		private SqlConnection sqlconnection;
		/// <summary>
		/// Null until the first start; stopping only disables it, and each later start builds a
		/// fresh instance.
		/// </summary>
		private Timer exporttimer;
		private CondorSigmaExportSettings exportsettings;
		/// <summary>
		/// Set while PerformExport runs, so an overlapping timer tick or Run click returns without
		/// exporting.
		/// </summary>
		private Boolean exportBusy;

		public MainWindow()
		{
			InitializeComponent();

			exportsettings = new CondorSigmaExportSettings();
			// Loading must come before the DataContext assignment because it may replace
			// exportsettings with a new instance; binding first would leave the UI on the default
			// object.
			LoadExportSettings();
			this.DataContext = exportsettings;

			try
			{
				// If creating or opening the connection throws, the handler below reports it and
				// auto-start is skipped, since both sit in the same try.
				this.sqlconnection = new SqlConnection(this.exportsettings.connectionString);
				this.sqlconnection.Open();

				// Auto-start the export process.
				if (this.exportsettings.autoStart)
				{
					StartExportTimerTask();
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
			// Runs on every close request. Settings are saved even when the user answers No and
			// the close is cancelled, so autoStart and other edits persist either way.
			this.Closing += (s, e) =>
			{
				Utils45.LogFunctionCall(this);

				try
				{
					// Confirmation is asked only while the timer is enabled; a stopped or
					// never-started timer lets the window close without a prompt.
					if (this.exporttimer != null && this.exporttimer.Enabled)
					{
						if (MessageBoxResult.No == Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.Are_you_sure_you_want_to_exit_the_Condor_Sigma_Export_software_etc, Properties.Resources.Title_Exit_warning, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
							e.Cancel = true;
					}
					SaveExportSettings();
					Trace.Flush();
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception, false);
				}
			};
		}

		/// <summary>
		/// Running state: Run and Start are hidden, Stop is shown and the settings grid is disabled
		/// so settings cannot be edited while the timer runs.
		/// </summary>
		private void UIDuringExport()
		{
			this.QueueInvoke(() =>
			{
				try
				{
					this.buttonRun.Visibility = Visibility.Hidden;
					this.buttonStart.Visibility = Visibility.Hidden;
					this.buttonStop.Visibility = Visibility.Visible;
					this.gridExportSettings.IsEnabled = false;
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception, false);
				}
			});
		}

		/// <summary>
		/// Idle state, the exact reverse of UIDuringExport.
		/// </summary>
		private void UIDefault()
		{
			this.QueueInvoke(() =>
			{
				try
				{
					this.buttonRun.Visibility = Visibility.Visible;
					this.buttonStart.Visibility = Visibility.Visible;
					this.buttonStop.Visibility = Visibility.Hidden;
					this.gridExportSettings.IsEnabled = true;
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception, false);
				}
			});
		}

		/// <summary>
		/// If the data and file query statements are empty, report this fact.
		/// </summary>
		private void ReportQueryErrors()
		{
			// Checks the text boxes, not the settings object. One empty data query is accepted,
			// and only both empty is reported. Each empty field gets its own message box, so up to
			// three can appear in a row.
			if (this.textSQLDataQuery1.Text == "" && this.textSQLDataQuery2.Text == "")
				Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.The_SQL_data_query_1_and_2_statements_are_empty_etc, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
			if (this.textSQLFileCommand.Text == "")
				Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.The_SQL_Filename_statement_is_empty_etc, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
			if (this.textSQLUpdateCommand.Text == "")
				Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.The_SQL_Update_statement_is_empty_etc, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
		}

		/// <summary>
		/// Save the export settings
		/// </summary>
		private void SaveExportSettings()
		{
			try
			{
				XmlUtils.XmlWriteWithTypeInfoFile(exportsettings.SettingsFileName(), "CondorSigmaExportSettings", exportsettings);
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		/// <summary>
		/// Load the export settings
		/// </summary>
		private void LoadExportSettings()
		{
			try
			{
				// If the file is absent or reading throws, the default instance built in the
				// constructor stays in use.
				var exportSettingsFileName = exportsettings.SettingsFileName();
				if (System.IO.File.Exists(exportSettingsFileName))
				{
					exportsettings = XmlUtils.SafeReadXmlFile<CondorSigmaExportSettings>(exportSettingsFileName);
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		/// <summary>
		/// Start an export timer task depending on the timer setting.
		/// </summary>
		private void StartExportTimerTask()
		{
			try
			{
				// When CheckQueries fails nothing starts: the UI stays idle and autoStart keeps
				// its previous value.
				if (exportsettings.CheckQueries())
				{
					UIDuringExport();

					this.exportBusy = false;

					// Saved on close, so the next launch starts the timer from the constructor.
					this.exportsettings.autoStart = true;
					// Interval is in milliseconds for System.Timers.Timer, so an exportTimer of
					// 60000 gives one tick per minute.
					this.exporttimer = new Timer
					{
						Interval = this.exportsettings.exportTimer,
						Enabled = true
					};
					// Elapsed is raised on a thread-pool thread, so a slow export can overlap the
					// next tick; exportBusy makes such a tick return at once.
					this.exporttimer.Elapsed += exporttimer_Elapsed;
				}
				else
				{
					ReportQueryErrors();
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		/// <summary>
		/// Timer function, performs an export.
		/// </summary>
		private void exporttimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				PerformExport();
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		/// <summary>
		/// Perform the export functionality.
		/// </summary>
		private void PerformExport()
		{
			// The guard is shared by timer ticks and the Run button, so either one skips its
			// export while the other is running.
			if (this.exportBusy)
				return;

			try
			{
				this.exportBusy = true;
				// A false result stops the timer and shows the query-error message. autoStart is
				// not cleared here, so the next launch still starts automatically.
				if (!exportsettings.PerformExport(sqlconnection))
				{
					StopExportTimerTask();
					Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.The_select_query_and_file_name_query_do_not_give_the_same_number_of_records_etc, Properties.Resources.Title_Query_error, MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, false);
				}
			}
			finally
			{
				// Cleared in finally so an exception from the export does not leave the flag set
				// and block every later tick; the exception itself propagates to the caller's
				// handler.
				this.exportBusy = false;
			}
		}

		/// <summary>
		/// Stop the export timer task.
		/// </summary>
		private void StopExportTimerTask()
		{
			try
			{
				// The timer is disabled but kept, and autoStart is untouched; buttonStop_Click
				// clears autoStart separately.
				if (this.exporttimer != null)
					this.exporttimer.Enabled = false;

				UIDefault();
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonRun_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Run performs one export without starting the timer, after the same query check
				// that Start uses.
				if (exportsettings.CheckQueries())
				{
					PerformExport();
				}
				else
				{
					ReportQueryErrors();
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonTestSQLDataQuery1_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// The text box only decides whether the test runs; the query executed is the
				// settings value runSQLDataQuery1String. A null result is reported as no results.
				if (textSQLDataQuery1.Text != "")
				{
					var queryresult = exportsettings.RunSQLData(sqlconnection, exportsettings.runSQLDataQuery1String);
					if (queryresult != null)
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, string.Format(Properties.Resources.F2_Data_query_x_has_y_results, 1, queryresult.Count), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, false);
					}
					else
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, string.Format(Properties.Resources.F1_Data_query_x_has_no_results_etc, 1), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonTestSQLDataQuery2_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Same pattern as query 1: the text box gates the test, and runSQLDataQuery2String
				// is what runs.
				if (textSQLDataQuery2.Text != "")
				{
					var queryresult = exportsettings.RunSQLData(sqlconnection, exportsettings.runSQLDataQuery2String);
					if (queryresult != null)
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, string.Format(Properties.Resources.F2_Data_query_x_has_y_results, 2, queryresult.Count), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, false);
					}
					else
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, string.Format(Properties.Resources.F1_Data_query_x_has_no_results_etc, 2), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonTestSQLFile_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				if (textSQLFileCommand.Text != "")
				{
					// Unlike the data-query tests, the text box content itself is passed to
					// RunSQLFileName.
					var queryresult = exportsettings.RunSQLFileName(sqlconnection, this.textSQLFileCommand.Text);
					if (queryresult != null)
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, string.Format(Properties.Resources.F1_File_name_query_has_y_results, queryresult.Count), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, false);
					}
					else
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.File_name_query_has_no_results_etc, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonTestSQLHead_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				if (textSQLFileheaderCommand.Text != "")
				{
					// The header command is tested through the same RunSQLFileName call as the
					// file name query.
					var queryresult = exportsettings.RunSQLFileName(sqlconnection, this.textSQLFileheaderCommand.Text);
					if (queryresult != null)
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, string.Format(Properties.Resources.F1_File_header_query_has_y_results, queryresult.Count), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, false);
					}
					else
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.File_header_query_has_no_results_etc, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonSQLUpdate_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				if (textSQLUpdateCommand.Text != "")
				{
					// RunSQLUpdate reports its outcome as a bool rather than a result list, so
					// there is no count to show.
					var queryresult = exportsettings.RunSQLUpdate(sqlconnection, this.textSQLUpdateCommand.Text);
					if (queryresult)
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.Update_query_is_working_okay, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, false);
					}
					else
					{
						Utils.MessageBoxImpl.MessageBoxShow(this, Properties.Resources.Update_query_is_not_working_okay_etc, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonStart_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				StartExportTimerTask();
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonStop_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Saved on close, so the next launch does not start the timer.
				this.exportsettings.autoStart = false;
				// Stopping only disables the timer and restores the idle buttons; the connection
				// stays open for later runs or tests.
				StopExportTimerTask();
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonExit_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				this.Close();
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		private void buttonChangeDirectory_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				var chosenDirectory = Utils.FolderBrowserDialog(this);
				// A null or empty result from the folder dialog leaves exportDirectory unchanged.
				if (!String.IsNullOrEmpty(chosenDirectory))
				{
					this.exportsettings.exportDirectory = chosenDirectory;
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		#region Help Menu

		/// <summary>
		/// Records the call, then lets Utils show the log file.
		/// </summary>
		private void MenuItem_HelpViewLogfile_Click(object sender, RoutedEventArgs e)
		{
			Utils45.LogFunctionCall(this);
			Utils.ViewLogfile();
		}

		private void MenuItem_HelpViewAllLogfiles_Click(object sender, RoutedEventArgs e)
		{
			Utils45.LogFunctionCall(this);
			try
			{
				Utils.ViewAllLogfiles();
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception, false);
			}
		}

		#endregion

		#region IDisposable Support

		private bool disposedValue = false; // Detect redundant calls

		/// <summary>
		/// Releases the connection once; disposedValue makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					sqlconnection?.Dispose();
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion




	}
}
