/*
 * Context-menu handlers for the measurement grid `dbSamples` of the test screen. They act on the
 * selected rows: they enable or disable measurements, open, close or change samples, clear export
 * flags, set correlation factors, edit remarks, move measurements to another sample, export files,
 * take pictures and start grading runs. Most handlers log the click through
 * `Utils45.OperatorLogSend` and send any exception to `Utils.HandleException`. Changes are made on
 * repository entities, written with `SavePendingChanges`, and followed by either
 * `CalculateStatisticsAndVerifySPCWarnings` or `UnloadandReloadData`. Handlers that open modal
 * dialogs set `joystickButtonsDisabledForTestScreen` and clear it again in a `finally` block.
 * Grading run settings are kept as XML in `GradingRunSettings.xml` under `BaseDir`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Collections;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;
using System.Windows.Controls.Primitives;
using WELRORA.SPCDatabase;
using WELRORA.SigmaInterfaces;
using WELRORA.Statistics;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlTestScreen.xaml
	/// </summary>
	public partial class UserControlTestScreen : UserControl, IUserControlWithAuthorisations, IUserControlWithPictureIcon, INotifyPropertyChanged, WELRORA.SharedClasses.IAutomationContainerControl, IMeasurementCalculationProvider, IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
	{

		/// <summary>
		/// Enables a measurement
		/// </summary>
		private void menuitemEnable_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemEnable_Click");
			try
			{
				// Counts the measurements that were really enabled. Saving and recalculating the
				// statistics happen only when at least one changed, so a selection with nothing to
				// enable writes nothing.
				int count = 0;

				// To prevent message pop-ups for multiple results.
				bool failedDueToNotUpdatedResultCodesShown = true;

				// Each selected row is the displayed entity. The repository copy is fetched
				// separately below, and both copies get the new flag so the grid and the stored
				// data agree.
				foreach (MEAS_Measurements dboMeas in this.dbSamples.SelectedItems)
				{
					// Only rows whose sample has no `SAMP_EndDate` and which are currently
					// disabled are handled. Rows of ended samples and rows that are already
					// enabled are skipped.
					if (!repository.TryGetSampleFromNr(dboMeas.MEAS_SampleNr).SAMP_EndDate.HasValue && dboMeas.MEAS_Disabled)
					{
						MEAS_Measurements measSel = repository.GetMeasurement(dboMeas.MEAS_SampleNr, dboMeas.MEAS_MeasurementNr);
						if (measSel != null)
						{
							// Fallback to BadClassification if exception occurs
							ENResultCodeActions resultCodeAction = ENResultCodeActions.BadClassification;
							// `resultCodeAction` changes only when the measurement has a result
							// code whose action is `DoNotUse`. Otherwise it keeps the
							// `BadClassification` start value and enabling goes ahead.
							if (measSel.MEAS_ResultcodeIndex!=null)
							{
								if (repository.GetResultcodeByIndex(dboMeas.MEAS_ResultcodeIndex.Value).RCOD_ResultcodeAction == (int)ENResultCodeActions.DoNotUse)
								{
									resultCodeAction = ENResultCodeActions.DoNotUse;
								}
							}

							// A `DoNotUse` result code blocks enabling. With one selected row the
							// message names the sample and measurement numbers; with several rows
							// a single generic message is shown instead.
							if (resultCodeAction == ENResultCodeActions.DoNotUse)
							{
								if (this.dbSamples.SelectedItems.Count == 1)
								{
									string messagetext = String.Format(Properties.Resources.F2_The_measurement_with_sample_nr_and_sequence_nr_cannot_be_enabled_because,
										dboMeas.MEAS_SampleNr,
										dboMeas.MEAS_MeasurementNr);
									Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), messagetext, Properties.Resources.Enable_measurement, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
								}
								else
								{
									if (failedDueToNotUpdatedResultCodesShown)
									{
										Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), Properties.Resources.One_or_more_measurements_cannot_be_enabled_because, Properties.Resources.Enable_measurement, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
										failedDueToNotUpdatedResultCodesShown = false;
									}
								}
							}
							else
							{
								// The statistics object is told first, then both the grid row and
								// the repository entity are marked enabled. The row is counted
								// toward the save below.
								this.measresultstats.EnableMeasurement(dboMeas);
								measSel.MEAS_Disabled = false;
								dboMeas.MEAS_Disabled = false;
								count++;
							}
						}
					}
				}
				if (count > 0)
				{
					// One save after the loop covers every enabled row. The statistics and SPC
					// warnings are then recalculated on the new set.
					this.repository.SavePendingChanges();
					CalculateStatisticsAndVerifySPCWarnings();
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Disables a measurement
		/// </summary>
		private void menuitemDisable_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemDisable_Click");
			try
			{
				// Works like enabling, but no result-code check is done. Any open, enabled row is
				// disabled.
				int count = 0;

				foreach (MEAS_Measurements dboMeas in this.dbSamples.SelectedItems)
				{
					// Rows of samples with an end date and rows already disabled are skipped.
					if (!repository.TryGetSampleFromNr(dboMeas.MEAS_SampleNr).SAMP_EndDate.HasValue && !dboMeas.MEAS_Disabled)
					{
						MEAS_Measurements measSel = repository.GetMeasurement(dboMeas.MEAS_SampleNr, dboMeas.MEAS_MeasurementNr);
						if (measSel != null)
						{
							measresultstats.DisableMeasurement(dboMeas);
							dboMeas.MEAS_Disabled = true;
							measSel.MEAS_Disabled = true;

							count++;
						}
					}
				}
				if (count > 0)
				{
					this.repository.SavePendingChanges();
					CalculateStatisticsAndVerifySPCWarnings();
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Opens the grading window with the loaded measurement.
		/// </summary>
		private void menuitemGrading_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemGrading_Click");
			try
			{
				// Grading uses only the focused row, even when several rows are selected.
				MEAS_Measurements dboMeas = this.dbSamples.SelectedItem as MEAS_Measurements;
				if (dboMeas != null)
				{
					IMeasurement OpenedMeasurement = null;

					try
					{
						// A missing details file is reported but does not stop grading.
						// `PerformGrading` is then called with a null `OpenedMeasurement`.
						OpenedMeasurement = this.repository.MeasurementReadDetails(App.MachineParameters.ResultsDir, dboMeas);
					}
					catch (FileNotFoundException e1)
					{
						Utils.HandleException(e1);
					}


					// `selectedmeas` changes only when the row differs from it. For example,
					// current 12/3 and clicked 12/4 calls `SetSelectedMeasurement`, while clicking
					// 12/3 again does not.
					if (this.selectedmeas.sampnr != dboMeas.MEAS_SampleNr ||
						this.selectedmeas.measnr != dboMeas.MEAS_MeasurementNr)
					{
						this.SetSelectedMeasurement(dboMeas);
					}

					PerformGrading(null, dboMeas, OpenedMeasurement, false);
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Delete selected Measurement
		/// </summary>
		private void menuitemMeasDelete_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemMeasDelete_Click");
			try
			{
				DeleteMeasurement();
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Opens one or multiple sample(s).
		/// </summary>
		private void menuitemOpenSample_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemOpenSample_Click");
			try
			{
				// The empty sample acts as the starting "previous" value. Each row is compared
				// only with the row before it, so selected rows from samples 5, 5, 7, 5 open
				// sample 5, then 7, then 5 again.
				SAMP_Samples previousSample = new SAMP_Samples();

				foreach (MEAS_Measurements dboMeas in this.dbSamples.SelectedItems)
				{
					if (previousSample.SAMP_SampNr != dboMeas.MEAS_SampleNr)
					{
						previousSample = this.repository.TryGetSampleFromNr(dboMeas.MEAS_SampleNr);

						if (previousSample != null)
						{
							this.repository.OpenSample(previousSample);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Close a sample
		/// </summary>
		private void menuitemCloseSample_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemCloseSample_Click");
			try
			{
				// Uses the same previous-row grouping as opening: `CloseSample` runs once per run
				// of adjacent rows from one sample.
				SAMP_Samples previousSample = new SAMP_Samples();

				foreach (MEAS_Measurements dboMeas in this.dbSamples.SelectedItems)
				{
					if (previousSample.SAMP_SampNr != dboMeas.MEAS_SampleNr)
					{
						previousSample = this.repository.TryGetSampleFromNr(dboMeas.MEAS_SampleNr);

						if (previousSample != null)
						{
							CloseSample(previousSample);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Takes a picture of the currently selected measurement
		/// </summary>
		private async void menuitemMakePicture_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemMakePicture_Click");

			try
			{
				// Returning here still runs the `finally` block, so the data is reloaded even when
				// the machine was busy.
				if (_tester.MachineBusy)
					return;

				MEAS_Measurements dboMeasurement = this.dbSamples.SelectedItem as MEAS_Measurements;
				if (dboMeasurement != null)
				{
					// The picture run goes to a long-running pool task to keep the UI thread free.
					// `await` resumes on the UI thread, and the reload in `finally` follows
					// success or failure.
					await Task.Factory.StartNew(() =>
					{
						Utils45.LogStartBackgroundTask(this, "Picture run", "menuitemMakePicture_Click");
						PictureRun(new List<MEAS_Measurements>() { dboMeasurement }, _tester.StagePositionForPicturesAfterMeasurement);
					}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				UnloadandReloadData();
			}
		}

		/// <summary>
		/// Takes a pictures of all measurements in the sample of the selected measurement
		/// </summary>
		private async void miPictureRun_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "miPictureRun_Click");

			try
			{
				if (_tester.MachineBusy)
					return;

				// Read on the UI thread before the task starts, because it reads
				// `dbSamples.SelectedItem`. A `NoSampleSelectedException` from it is caught below.
				List<MEAS_Measurements> dboMeasurements = GetAllDboMeasurementsCurrentSample();

				await Task.Factory.StartNew(() =>
				{
					Utils45.LogStartBackgroundTask(this, "Picture run", "miPictureRun_Click");
					PictureRun(dboMeasurements, _tester.StagePositionForPicturesAfterMeasurement);
				}, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				UnloadandReloadData();
			}
		}

		/// <summary>
		/// Returns every measurement of the sample of the focused row, not only the selected rows.
		/// It throws when no row is selected.
		/// </summary>
		private List<MEAS_Measurements> GetAllDboMeasurementsCurrentSample()
		{
			MEAS_Measurements measSel = this.dbSamples.SelectedItem as MEAS_Measurements;
			if (measSel == null)
				throw new NoSampleSelectedException("No sample selected");

			return this.repository.GetMeasurementsForSampleNr(measSel.MEAS_SampleNr);
		}

		public List<Position> GetStartMeasurementPositionsCurrentSample()
		{
			// Turns the sample's measurements into positions through
			// `DboMeasurements2Measurements` and `Measurements2Positions`.
			List<MEAS_Measurements> dboMeasurements = GetAllDboMeasurementsCurrentSample();
			return Measurements2Positions(this.repository.DboMeasurements2Measurements(dboMeasurements));
		}
		
		/// <summary>
		/// Changes the sample
		/// </summary>
		private void menuitemChangeSample_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemChangeSample_Click");
			try
			{
				joystickButtonsDisabledForTestScreen = true;
				// The sample change is only offered outside GRR mode and with a positive `FormNr`.
				if (_grrmode == false && FormNr > 0)
				{
					MEAS_Measurements meassel = this.dbSamples.SelectedItem as MEAS_Measurements;
					if (meassel != null)
					{
						SAMP_Samples sample = this.repository.TryGetSampleFromNr(meassel.MEAS_SampleNr);
						if (sample != null)
						{
							FORM_Forms form = this.repository.TryGetFormNr(this.FormNr);
							if (form != null)
							{
								// `ChangeSampleWithForm` returns the new sample or null. The
								// measurements are reloaded only when a sample came back.
								SAMP_Samples newsample = this.repository.ChangeSampleWithForm(sample, form, this._tester, this.itemdictionary);
								if (newsample != null)
								{
									sample = newsample;
									LoadMeasurements();
								}
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				joystickButtonsDisabledForTestScreen = false;
			}

		}

		private void menuitemTriggerExportSample_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemTriggerExportSample_Click");
			// Uses the previous-row grouping as when opening samples. A sample's `SAMP_Export` is
			// set to false only when it is currently true, and each such change is saved at once.
			SAMP_Samples previousSample = new SAMP_Samples();

			foreach (MEAS_Measurements dboMeas in this.dbSamples.SelectedItems)
			{
				if (previousSample.SAMP_SampNr != dboMeas.MEAS_SampleNr)
				{
					previousSample = this.repository.TryGetSampleFromNr(dboMeas.MEAS_SampleNr);

					if (previousSample != null && previousSample.SAMP_Export)
					{
						previousSample.SAMP_Export = false;
						this.repository.SavePendingChanges();
					}
				}
			}
		}

		/// <summary>
		/// Trigger export measurement
		/// </summary>
		private void menuitemTriggerExportMeasurement_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemTriggerExportMeasurement_Click");
			try
			{
				foreach (MEAS_Measurements dboMeas in this.dbSamples.SelectedItems)
				{
					// Every result of each selected measurement has `MRES_Export` cleared. The
					// save happens per measurement whose results were found.
					List<MRES_MeasurementResults> mresdbo = this.repository.GetMeasurementResults(dboMeas.MEAS_SampleNr, dboMeas.MEAS_MeasurementNr);
					if (mresdbo != null)
					{
						foreach (MRES_MeasurementResults mres in mresdbo)
						{
							if (mres.MRES_Export)
							{
								mres.MRES_Export = false;

							}
						}
						this.repository.SavePendingChanges();
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Change correlation factor
		/// </summary>
		private void menuitemCorrelationFactor_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemCorrelationFactor_Click");
			bool correlationfactorChanged = false;
			try
			{
				MEAS_Measurements dboMeas = this.dbSamples.SelectedItem as MEAS_Measurements;
				if (dboMeas != null)
				{
					// The dialog starts with the focused row's factor, and the confirmed value is
					// applied to every selected row.
					double factor = this.repository.GetCorrelationFactor(dboMeas);

					WindowCorrelationFactor ewindow = new WindowCorrelationFactor(Window.GetWindow(this));
					ewindow.CorrelationFactor = factor;
					ewindow.ShowDialog();
					// `Confirmed` is read from the `WindowCorrelationFactor` class after the
					// dialog has closed.
					if (WindowCorrelationFactor.Confirmed)
					{
						factor = ewindow.CorrelationFactor;

						foreach (MEAS_Measurements dboMeasSel in this.dbSamples.SelectedItems)
						{
							List<MRES_MeasurementResults> mresdbo = this.repository.GetMeasurementResults(dboMeasSel.MEAS_SampleNr, dboMeasSel.MEAS_MeasurementNr);
							if (mresdbo != null && mresdbo.Count() > 0)
							{
								foreach (MRES_MeasurementResults mres in mresdbo)
								{

									// The trial and warning result cannot have a correlation factor
									switch ((TestResultType)mres.MRES_ResultNr)
									{
										case TestResultType.RES_WarningResult:
										case TestResultType.RES_TrialResult:
											continue;
									}

									//Update the result
									if (mres.MRES_Correlation != factor && ((TestResultType)mres.MRES_ResultNr) != TestResultType.RES_WarningResult &&
										((TestResultType)mres.MRES_ResultNr) != TestResultType.RES_Height && ((TestResultType)mres.MRES_ResultNr) != TestResultType.RES_TrialResult)
									{
										mres.MRES_Correlation = factor;

										correlationfactorChanged = true;
									}
								}
								this.repository.SavePendingChanges();
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				// The view is reloaded only when some factor changed. Otherwise the hint is
				// reported, which also happens when the dialog was cancelled or no row was
				// selected.
				if (correlationfactorChanged)
				{
					UnloadandReloadData();
				}
				else
				{
					Utils.ReportProgress("Only measurements with force, energy or pressure results support the positional correction factor.");
				}
			}
		}

		/// <summary>
		/// Opens a window to add or change a remark of the sample.
		/// </summary>
		private void menuitemSampleRemark_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemSampleRemark_Click");
			try
			{
				joystickButtonsDisabledForTestScreen = true;
				MEAS_Measurements measSel = this.dbSamples.SelectedItem as MEAS_Measurements;
				if (measSel != null)
				{
					SAMP_Samples sample = this.repository.TryGetSampleFromNr(measSel.MEAS_SampleNr);
					if (sample != null)
					{
						// After the dialog closes, the edited text is read from the
						// `WindowRemark.Remark` class member. It is saved only if it differs from
						// the stored remark.
						WindowRemark remark = new WindowRemark(this.parentWindow, sample.SAMP_Remark, Properties.Resources.Title_sample_remark, null, this._tester);
						remark.ShowDialog();
						if (sample.SAMP_Remark != WindowRemark.Remark)
						{
							sample.SAMP_Remark = WindowRemark.Remark;
							this.repository.SavePendingChanges();
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				joystickButtonsDisabledForTestScreen = false;
			}
		}

		/// <summary>
		/// Creates a grading run settings file
		/// </summary>
		void CreateGradingRunSettingsFile(string filepath, GradingRunSettings gradingRunSettings)
		{
			Utils45.OperatorLogSend(this, "CreateGradingRunSettingsFile");
			try
			{
				// `FileMode.CreateNew` throws if the file already exists, and that exception goes
				// to `HandleException`. `SaveGradingRunSettings` deletes the file first for this
				// reason.
				XmlSerializer x = new XmlSerializer(typeof(GradingRunSettings));
				using (System.IO.FileStream fs = new System.IO.FileStream(filepath, System.IO.FileMode.CreateNew))
				{
					x.Serialize(fs, gradingRunSettings);
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Loads a grading run settings file
		/// </summary>
		GradingRunSettings LoadGradingRunSettings(string filepath)
		{
			Utils45.OperatorLogSend(this, "LoadGradingRunSettings");
			GradingRunSettings gradingRunSettings = null;

			try
			{
				// The reader rejects DTDs and resolves no external resources. Any failure, or
				// content that is not a `GradingRunSettings`, makes the method return null.
				using (FileStream fs = new FileStream(filepath, System.IO.FileMode.Open))
				using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					XmlSerializer x = new XmlSerializer(typeof(GradingRunSettings));

					gradingRunSettings = new GradingRunSettings();
					gradingRunSettings = x.Deserialize(reader) as GradingRunSettings;
				}
			}	
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}

			return gradingRunSettings;
		}

		/// <summary>
		/// Gets the grading run settings
		/// </summary>
		GradingRunSettings GetGradingRunSettings()
		{
			Utils45.OperatorLogSend(this, "GetGradingRunSettings");
			GradingRunSettings gradingRunSettings = null;
			try
			{
				// When the file is missing, default settings are created and written, so the first
				// call creates the file.
				string filepath = System.IO.Path.Combine(App.MachineParameters.BaseDir, "GradingRunSettings.xml");
				if (File.Exists(filepath))
				{
					gradingRunSettings = LoadGradingRunSettings(filepath);
				}
				else
				{
					gradingRunSettings = new GradingRunSettings();
					CreateGradingRunSettingsFile(filepath, gradingRunSettings);
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			return gradingRunSettings;
		}

		/// <summary>
		/// Saves the grading run settings
		/// </summary>
		void SaveGradingRunSettings(GradingRunSettings gradingRunSettings)
		{
			Utils45.OperatorLogSend(this, "SaveGradingRunSettings");
			try
			{
				string filepath = System.IO.Path.Combine(App.MachineParameters.BaseDir, "GradingRunSettings.xml");
				// The old file is deleted first because `CreateGradingRunSettingsFile` only
				// creates new files.
				if (File.Exists(filepath))
				{
					File.Delete(filepath);
				}
				System.Diagnostics.Trace.WriteLine(gradingRunSettings.ToString());
				CreateGradingRunSettingsFile(filepath, gradingRunSettings);
			}
			catch(Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Performs a grading run
		/// </summary>
		void PerformGradingRun(MEAS_Measurements measurement, GradingRunSettings gradingRunSettings)
		{
			// Returns without any message when no measurement is given or the machine is busy.
			if (measurement == null)
			{
				return;
			}

			if (_tester.MachineBusy)
			{
				return;
			}
			else
			{
				// `MEAS_MethodHistoryNr` must have a value, because `.Value` is read below. An
				// `InvalidOperationException` from it reaches the caller's catch.
				int? resultcodegroup = measurement.MEAS_MethodHistoryNr;
				int? resultcodegroupnr = null;

				IMethod method = null;

				MHIS_MethodHistory mh = this.repository.TryGetMethodHistoryFromHistorynr(resultcodegroup.Value);

				IMethod toolingname = this.machineParameters.CurrentlySelectedMethod;
				// When the machine's selected method has the same number as the history's method,
				// the settings and result code group come from the current method record. For
				// example, selected method 4 and history method 4 uses `METH_Methods` 4. Otherwise
				// they come from the history record.
				if (toolingname != null && mh != null &&
					toolingname.Nr == mh.MHIS_MethodNr)
				{
					METH_Methods m = this.repository.TryGetMethodByNumber(mh.MHIS_MethodNr);
					if (m != null)
					{
						method = this.repository.GetMethodSetting(m);
						resultcodegroupnr = m.METH_ResultcodeGroupNr;
					}
				}
				else if (mh != null)
				{
					resultcodegroupnr = mh.MHIS_ResultcodeGroupNr;
					method = this.repository.GetMethodSetting(mh);
				}

				// The grading window opens only when both a result code group number and a method
				// were found and the group exists.
				if ((resultcodegroupnr.HasValue && method != null))
				{
					RCGR_ResultcodeGroups resultcodeGroup = this.repository.GetResultcodeGroup(resultcodegroupnr);
					if (resultcodeGroup != null)
					{
						WindowGrading qcrunWindow = new WindowGrading(Window.GetWindow(this), resultcodeGroup, UserControlTestScreen.resultcodes, this._tester, measurement.MEAS_SampleNr, gradingRunSettings, method, resulttype);
						qcrunWindow.ShowDialog();

						// Reloads the data after the modal grading window closes, to show its
						// results.
						UnloadandReloadData();
					}
				}
			}
		}

		/// <summary>
		/// Opens the window for the grading run settings
		/// </summary>
		private void menuitemGradingRun_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemGradingRun_Click");
			try
			{
				joystickButtonsDisabledForTestScreen = true;
				// Null means loading failed and was already reported, and then nothing else
				// happens.
				GradingRunSettings gradingRunSettings = GetGradingRunSettings();
				if (gradingRunSettings != null)
				{
					WindowGradingRunSettings win = new WindowGradingRunSettings(this.parentWindow, gradingRunSettings, this._tester);
					win.ShowDialog();
					if (WindowGradingRunSettings.Confirmed == true)
					{
						MEAS_Measurements dboMeas = this.dbSamples.SelectedItem as MEAS_Measurements;
						if (dboMeas != null)
						{
							// Settings are saved only after confirmation with a focused row. The
							// same object shown in the dialog is saved and passed to the run.
							SaveGradingRunSettings(gradingRunSettings);
							PerformGradingRun(dboMeas, gradingRunSettings);
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				joystickButtonsDisabledForTestScreen = false;
			}
		}


		/// <summary>
		/// Opens a window to change the remark of the measurement.
		/// </summary>
		private void menuitemMeasRemark_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemMeasRemark_Click");
			try
			{
				joystickButtonsDisabledForTestScreen = true;
				MEAS_Measurements measSel = this.dbSamples.SelectedItem as MEAS_Measurements;
				if (measSel != null)
				{
					MEAS_Measurements meas = this.repository.GetMeasurement(measSel.MEAS_SampleNr, measSel.MEAS_MeasurementNr);
					if (meas != null)
					{
						WindowRemark remark = new WindowRemark(this.parentWindow, meas.MEAS_Remark, Properties.Resources.Measurement_remark, null, this._tester);
						remark.ShowDialog();
						// Holds the text to copy to other selected rows; if the remark did not
						// change it keeps the shown remark.
						string removeRemark = meas.MEAS_Remark;
						if (meas.MEAS_Remark != WindowRemark.Remark)
						{
							meas.MEAS_Remark = WindowRemark.Remark;
							measSel.MEAS_Remark = WindowRemark.Remark;
							removeRemark = WindowRemark.Remark;
							this.repository.SavePendingChanges();
						}

						MessageBoxResult resultConfirm = MessageBoxResult.No;
						// The extra question is asked only for multi-row selections. On Yes, every
						// selected row, the focused one included, gets `removeRemark`, with one
						// save at the end.
						if (this.dbSamples.SelectedItems.Count > 1)
						{
							resultConfirm = Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), Properties.Resources.Apply_remark_multiple_measurements, Properties.Resources.Change_measurement_remarks, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
							if (resultConfirm == MessageBoxResult.Yes)
							{
								foreach (MEAS_Measurements measSelMulti in this.dbSamples.SelectedItems)
								{
									MEAS_Measurements measMulti = this.repository.GetMeasurement(measSelMulti.MEAS_SampleNr, measSelMulti.MEAS_MeasurementNr);
									if (measMulti != null)
									{
										measMulti.MEAS_Remark = removeRemark;
										measSelMulti.MEAS_Remark = removeRemark;
									}
								}
								this.repository.SavePendingChanges();
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				joystickButtonsDisabledForTestScreen = false;
			}
		}

		/// <summary>
		/// Transfer a measurement to another sample
		/// </summary>
		private void menuitemTransferMeasurement_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemTransferMeasurement_Click");
			joystickButtonsDisabledForTestScreen = true;
			try
			{

				MEAS_Measurements dboMeas = this.dbSamples.SelectedItem as MEAS_Measurements;
				if (dboMeas != null)
				{
					MEAS_Measurements selmeasurement = this.repository.GetMeasurement(dboMeas.MEAS_SampleNr, dboMeas.MEAS_MeasurementNr);
					if (selmeasurement != null)
					{
						SAMP_Samples sel = this.repository.TryGetSampleFromNr(selmeasurement.MEAS_SampleNr);
						if (sel != null)
						{
							WindowTransferMeasurement wtm = new WindowTransferMeasurement(this.parentWindow, selmeasurement, sel);
							wtm.ShowDialog();


							// `TranferConfirmed` is read from the `WindowTransferMeasurement`
							// class. The results are looked up with `dboMeas`'s old numbers, so
							// this must happen before `dboMeas.MEAS_SampleNr` is changed.
							if (WindowTransferMeasurement.TranferConfirmed == true)
							{
								//Update the mres because it has a reference to the samples.
								List<MRES_MeasurementResults> mresdbo = this.repository.GetMeasurementResults(dboMeas.MEAS_SampleNr, dboMeas.MEAS_MeasurementNr);
								foreach (MRES_MeasurementResults mres in mresdbo)
								{
									mres.MRES_SampleNr = selmeasurement.MEAS_SampleNr;
								}
								this.repository.SavePendingChanges();

								//Update the samplenr of the measurement in MEAS_Measurements
								dboMeas.MEAS_SampleNr = selmeasurement.MEAS_SampleNr;
								this.repository.SavePendingChanges();

								// Reloads the grid and selects the moved measurement again.
								LoadMeasurements();
								ShowSelectedMeasurementInDataGrid();
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				joystickButtonsDisabledForTestScreen = false;
			}
		}

		/// <summary>
		/// Exports the measurement file to CSV.
		/// </summary>
		private void menuitemMeasExporttoCSV_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "menuitemMeasExporttoCSV_Click");
			try
			{
				foreach (object dboResult in this.dbSamples.SelectedItems)
				{
					MEAS_Measurements dboMeas = dboResult as MEAS_Measurements;
					if (dboMeas != null)
					{

						// The details file path comes from the results directory and the sample
						// and measurement numbers. The CSV is written next to it with a `.csv`
						// extension. I/O errors are shown to the user and other errors go to
						// `HandleException`.
						string filepath = BaseMeasurement.SuggestPathNameMeasurement(App.MachineParameters.ResultsDir, dboMeas.MEAS_SampleNr, dboMeas.MEAS_MeasurementNr);
						IMeasurement measurement = repository.MeasurementReadDetailsFromFilePath(filepath);
						if (measurement != null)
						{
							filepath = System.IO.Path.ChangeExtension(filepath, ".csv");
							measurement.SaveAsCSV(filepath);
							Utils.ReportProgress(string.Format("Measurement csv file exported to {0}.", filepath));
						}
					}
				}
			}
			catch (IOException ioExc)
			{
				Utils.HandleExpectedException(ioExc);
				Utils.MessageBoxImpl.MessageBoxFail(parentWindow, ioExc.Message);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// This method exports the measurement file to XML.
		/// </summary>
		private void miExportToXML_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "miExportToXML_Click");
			try
			{
				MEAS_Measurements dboMeas = this.dbSamples.SelectedItem as MEAS_Measurements;
				if (dboMeas != null)
				{

					string filepath = BaseMeasurement.SuggestPathNameMeasurement(App.MachineParameters.ResultsDir, dboMeas.MEAS_SampleNr, dboMeas.MEAS_MeasurementNr);

					// Only the compressed `.gz` file is checked. It is decompressed beside itself
					// and the path without `.gz` is reported; nothing is reported when it is
					// absent.
					string filepath2 = filepath + ".gz";
					if (File.Exists(filepath2))
					{
						UtilsCompress.DecompressFile(filepath2);
						Utils.ReportProgress(string.Format("Measurement XML file exported to {0}.", filepath));
					}
				}
			}
			catch (IOException ioExc)
			{
				Utils.HandleExpectedException(ioExc);
				Utils.MessageBoxImpl.MessageBoxFail(parentWindow, ioExc.Message);
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
		}

		/// <summary>
		/// Collapses all menuitems of the context menu
		/// </summary>
		private void CollapseAllContextMenuItems(ContextMenu menu)
		{
			foreach (object item in menu.Items)
			{
				// Every item is cast to `MenuItem` and hidden.
				MenuItem menuItem = (MenuItem)item;
				menuItem.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Makes all menuitems of the context menu visible
		/// </summary>
		/// <param name="menu">The menu.</param>
		private void ShowAllContextMenuItems(ContextMenu menu)
		{
			foreach (object item in menu.Items)
			{
				MenuItem menuItem = (MenuItem)item;
				menuItem.Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// Unloads the tables and reloads the data.
		/// </summary>
		private void UnloadandReloadData(bool selectLastRecord = true)
		{
			// The wait cursor and `BeginInit`/`EndInit` enclose the reload, and `finally` restores
			// both even on failure. Pending changes are saved before the views are cleared, then
			// refiltered with `selectLastRecord`, then the graphs are rebuilt.
			Mouse.OverrideCursor = Cursors.Wait;
			this.BeginInit();
			try
			{
				this.repository.SavePendingChanges();

				ClearViews();

				OnFilterPropertyChanged("UnloadandReloadData", selectLastRecord);
				ReloadGraphViews();
				MeasurementBasedReloadGraphViews();
			}
			catch (Exception exc)
			{
				Utils.HandleException(exc);
			}
			finally
			{
				this.EndInit();
				Mouse.OverrideCursor = null;
			}
		}

		private void PictureRun(IEnumerable<MEAS_Measurements> dboMeasurements, StagePosition stagePos)
		{
			// Runs on the background task and checks the busy flag again. It turns the rows into
			// measurements and then into positions and file names, and the tester takes pictures
			// at `stagePos`.
			if (_tester.MachineBusy)
				return;

			IEnumerable<IMeasurement> measurements = this.repository.DboMeasurements2Measurements(dboMeasurements);
			List<PositionAndFilename> pfs = Measurements2PositionsAndFileNames(measurements);

			this._tester.TakePictureAtToolPosition(stagePos, pfs);
		}
	}
}
