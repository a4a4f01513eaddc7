/*
 * Runs a test method on the tester, possibly several times, and turns each result into a stored
 * measurement within an SPC sample. DoTest checks the lockdown and start conditions, then blocks
 * while ExecuteMeasurementMethodSafeAsync loops over pre-lifts and repeats, records optional video
 * and pictures, and hands results to ProcessMeasurementResult or ProcessMeasurementResults. Those
 * pick or create an open sample, assign sample and sequence numbers, and call SaveMeasurement or
 * SaveMeasurements to check reject rules, write to the database, grade, prompt for remarks and
 * export. The singleton keeps state between these calls in _tester, _method and _lastSequenceNr,
 * and in MeasurementAccepted, which the save step sets and the loop reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.AutoFocus.Models;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
	public class TesterServices
	{
		/// <summary>
		/// Action number that MeasurementHasFailed compares with the machine result code's Action
		/// to decide that the result code rejects the measurement.
		/// </summary>
		private const int ResultcodeActionReject = 2;

		/// <summary>
		/// Set by DoTest and replaced again from SPCModel.GetTester() by Initialise before
		/// pictures, remarks and grading, so those steps use the model's current tester rather than
		/// the one passed in.
		/// </summary>
		private ITester _tester;
		/// <summary>
		/// Method of the most recent DoTest; used later by PerformAutoReplace, GetLatestSampleNr
		/// and TakePictureAfterTestAsync, which take no method argument.
		/// </summary>
		private IMethod _method;
		/// <summary>
		/// Read once in the constructor; it is null when machine parameters are missing, and later
		/// changes to the machine parameters are not picked up by this instance.
		/// </summary>
		private IEvaluator _evaluator;
		/// <summary>
		/// Counts NoCameraAssignedException in TakePictureAfterTestAsync for the whole life of the
		/// singleton, so only the first occurrence is reported.
		/// </summary>
		private int _nrOfNoCameraAssignedExceptions;
		/// <summary>
		/// Last sequence number given out on the single-measurement path. Zero means "ask the
		/// database", so it is reset at the start of every run and whenever a new sample is
		/// created; SaveMeasurement lowers it by one on a non-skipped reject so the number is
		/// reused.
		/// </summary>
		private int _lastSequenceNr;
		private static TesterServices _instance;

		/// <summary>
		/// Private so that the only instance comes from Instance.
		/// </summary>
		private TesterServices()
		{
			_evaluator = SPCModel.GetMachineParameters()?.Evaluator;
		}

		/// <summary>
		/// Refreshes _tester from the model; called at the start of the picture, remark and grading
		/// helpers.
		/// </summary>
		private void Initialise()
		{
			_tester = SPCModel.GetTester();
		}

		/// <summary>
		/// Creates the instance on the first read, without locking, and returns the same object
		/// afterwards.
		/// </summary>
		public static TesterServices Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new TesterServices();
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Set by SaveMeasurement: false on a reject, otherwise the grading result. The test loop
		/// and ProcessMeasurementResult read it after saving to decide whether to keep the video,
		/// take pictures and export.
		/// </summary>
		public bool MeasurementAccepted { get; private set; }
		
		/// <summary>
		/// Set only on the reject path of SaveMeasurement, from the skip flag returned by
		/// CheckIfValuesAreReject.
		/// </summary>
		public bool MeasurementSkipped { get; private set; }
		
		/// <summary>
		/// These four properties query SPCModel on every access instead of caching, so they follow
		/// any change in the model's current objects.
		/// </summary>
		private ISPCDataProviderInterface DataProviderInterface => SPCModel.GetSPCDataProviderInterface();

		private ISPCDataProviderSettings DataProviderSettings => SPCModel.GetSPCDataProviderSettings();

		private IApplicationDirectories ApplicationDirectories => SPCModel.GetApplicationDirectories();

		private IMachineParameters MachineParameters => SPCModel.GetMachineParameters();

		/// <summary>
		/// Handles a test request while the machine is busy: with the abort setting on, it reports
		/// a message-severity, non-accumulating error and aborts the tester; otherwise it only
		/// writes a trace line.
		/// </summary>
		public void DoTestMachineBusy(ITester tester)
		{
			if (DataProviderSettings.PressingTestButtonWhileTestingImpliesAbort)
			{
				Utils.ReportProgress("Machine busy, aborting ...");
				Utils.ReportError(new GenericTesterException("User requested abort (test button)", TesterApplicationErrors.AbortedByUser)
				{
					ErrorSeverity = ErrorSeverity.Message,
					Accumulate = false
				});
				tester.Abort(true);
			}
			else
			{
				Trace.WriteLine("Machine busy, ignoring ...");
			}
		}

		/// <summary>
		/// Fields are set first because LockDown and VerifySafeToStartTest work on _tester. An
		/// expired lockdown throws out of this method, while a failed safety check returns silently
		/// after its message box. The run is then awaited synchronously, so the caller stays
		/// blocked until every repeat has finished.
		/// </summary>
		public void DoTest(ITester tester, IMethod method, IViewModelTestScreen iviewModelTestScreen,
			IMeasurement failedMeasurement = null)
		{
			_tester = tester;
			_method = method;
			LockDown();
			if (!VerifySafeToStartTest())
			{
				return;
			}
			Trace.WriteLine($"Nr of runs: {iviewModelTestScreen.NrOfRepeats}");
			ExecuteMeasurementMethodSafeAsync(tester, method, iviewModelTestScreen, failedMeasurement).ConfigureAwait(false).GetAwaiter().GetResult();
		}

		private void LockDown()
		{
			// The nag popup is shown on the dispatcher before the expiry check, so an expired
			// lockdown still shows its message before the exception is thrown.
			ILockdown lockdown = _tester.Lockdown;
			if (lockdown != null)
			{
				if (lockdown.NagWithPopupEachMeasurement)
				{
					TaskServices.PerformInvokeDispatcherAction(() =>
						lockdown.ShowMessageBox(UtilsParentWindowTracking.GetCurrentParent(), true),
						"TesterServices.LockDown, show lockdown message");
				}
				if (lockdown.HasExpired && lockdown.InhibitTesting)
				{
					throw new EvaluationPeriodExpiredException(lockdown.LockdownMessage);
				}
			}
		}

		/// <summary>
		/// Shows the tester's reason in a message box and returns false; no test is started in that
		/// case.
		/// </summary>
		private bool VerifySafeToStartTest()
		{
			if (!_tester.VerifySafeToStartTest(out var reason))
			{
				Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), reason, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Main test loop. Each iteration either runs a pre-lift or runs and stores one measurement
		/// (or a batch for multi-measurement methods). The finally block always unclamps the tool
		/// and returns the stage to where it was at entry, even when an exception leaves the loop.
		/// </summary>
		private async Task ExecuteMeasurementMethodSafeAsync(ITester tester, IMethod method, IViewModelTestScreen iviewmodeltestscreen, IMeasurement failedMeasurement)
		{
			// Zero forces the first single measurement of this run to read the last sequence
			// number from the database.
			_lastSequenceNr = 0;
			{
				// Stage position at entry, restored in the finally block.
				StagePosition cameraStagePosition = _tester.CurrentStagePosition;
				try
				{
					if (method != null)
					{
						Utils.StartNewLogfileIfOlderThen(TimeSpan.FromHours(1.0));
						Utils.CollectGarbage();
						ICameraServiceUi cameraServiceUi = null;
						// Video uses the camera at the Lift position; when none is assigned the
						// exception is reported as expected and cameraServiceUi stays null, which
						// disables all recording steps below.
						if (DataProviderSettings.RecordVideoOfEachTest)
						{
							try
							{
								cameraServiceUi = _tester.CameraFromStagePosition(StagePosition.Lift);
							}
							catch (NoCameraAssignedException reason)
							{
								Utils.HandleExpectedException(reason, false);
							}
						}

						if (method is IMethodRequiringBondTester methodWithPictures &&
							methodWithPictures.MakePictureBeforeTest)
						{
							// Any picture left from an earlier test is deleted, so the File.Exists
							// check in ProcessMeasurementResult only finds a picture taken for
							// this test.
							string pictureFilePathName = PictureService.GetTemporaryMeasurementPictureFilePath();
							if (File.Exists(pictureFilePathName))
							{
								File.Delete(pictureFilePathName);
							}
							// When a computer-vision camera sits at the after-measurement stage
							// position, the tester takes the picture at the current tool position
							// and safe Z height; otherwise, including when the camera list is
							// null, a frame is saved directly from the camera at that position, if
							// any.
							if ((tester.GetAllCamerasUsedForComputerVision()?.ToList()?.Exists(s => s.stagePosition == tester.StagePositionForPicturesAfterMeasurement) ?? false))
							{
								await _tester.TakePictureAtToolPositionAsync(tester.StagePositionForPicturesAfterMeasurement, new List<PositionAndFilename>
								{
									new PositionAndFilename
									{
										Position = tester.GetPosition(false, true),
										Filename = pictureFilePathName,
									}
								}, null, tester.SafeZHeight);
							}
							else
							{
								ICameraServiceUi camera = _tester.CameraFromStagePosition(tester.StagePositionForPicturesAfterMeasurement);
								if (camera != null)
								{
									PictureServiceRequester requester = new PictureServiceRequester();
									await camera.SaveCameraPictureAsync(requester, pictureFilePathName,
										camera.GetDefaultImageFormat()).ConfigureAwait(false);
								}
							}
						}

						tester.EnableCalibrationMode(false, method.PerformNullingBeforeTest);
						_tester.ApplySensorFilter(iviewmodeltestscreen.GrrMode);
						// Every recording overwrites this one file; after an accepted measurement
						// it is moved to a name built from the sample and sequence numbers.
						string videoFilePath = Path.Combine(ApplicationDirectories.PictureDir, "currentVideo.avi");
						// Moves from the camera to the tool only when the stage is not at Lift,
						// deep access testing is enabled and the method moves while it runs.
						if (_tester.CurrentStagePosition != StagePosition.Lift &&
							tester.EnableDeepAccessTest && method.MovesDuringExecution)
						{
							tester.MoveFromCameraToRelativeToolPosition(true);
						}

						if (method is IMethodCalibration methodCalibration)
						{
							methodCalibration.Init();
						}

						// TestNr counts pre-lifts first and then the real tests. With NrOfPreLifts
						// 2 and NrOfRepeats 3, TestNr 0 and 1 are pre-lifts and 2 to 4 are tests;
						// at TestNr 2 the progress text is "test 01 of 3" (1 + 2 - 2).
						iviewmodeltestscreen.TestNr = 0;
						// Do the test repeatingly
						while (iviewmodeltestscreen.TestNr < iviewmodeltestscreen.NrOfPreLifts +
							iviewmodeltestscreen.NrOfRepeats)
						{
							Stopwatch stopwatch = new Stopwatch();
							stopwatch.Start();
							method.SetLogTimingStopWatch(stopwatch);
							IExternalInputTrigger externalInputTrigger = DataProviderSettings.ExternalInputTrigger;
							// The external trigger is ignored on the first iteration, so at least
							// one run always starts.
							if (iviewmodeltestscreen.TestNr != 0 &&
								iviewmodeltestscreen.EnableStopMultipleMeasurementsAfterExternalTrigger &&
								externalInputTrigger != null && externalInputTrigger.EndContinousTest)
							{
								Utils.ReportProgress("Stopped further execution because of external trigger");
								break;
							}

							if (iviewmodeltestscreen.TestNr < iviewmodeltestscreen.NrOfPreLifts)
							{
								Utils.ReportProgress($"Performing pre-lift {1 + iviewmodeltestscreen.TestNr:D2} of {iviewmodeltestscreen.NrOfPreLifts}");
							}
							else
							{
								Utils.ReportProgress($"Performing test {1 + iviewmodeltestscreen.TestNr - iviewmodeltestscreen.NrOfPreLifts:D2} of {iviewmodeltestscreen.NrOfRepeats}");
							}

							// Pre-lifts are treated specially only in GR&R mode: a calibration
							// method is executed and its result discarded, any other method is not
							// executed, and the iteration is just counted. Outside GR&R mode,
							// pre-lift iterations fall through and are measured and stored like
							// tests.
							if (iviewmodeltestscreen.GrrMode && iviewmodeltestscreen.TestNr < iviewmodeltestscreen.NrOfPreLifts)
							{
								if (method is IMethodCalibration methodCalibrationPreLift)
								{
									if (iviewmodeltestscreen.SelectedSPCSample != null)
									{
										methodCalibrationPreLift.GetComparerAndWeighset(out _, out _,
											out double weightset);

										// The sample's GRR weight is passed as a multiple of the
										// weight set, e.g. GRRWeight 500 with weightset 100 gives
										// 5.
										methodCalibrationPreLift.Prepare(iviewmodeltestscreen.SelectedSPCSample.Remark,
											iviewmodeltestscreen.SelectedSPCSample.GRRWeight / weightset, weightset);
									}

									bool isXYZTECuser = DataProviderSettings.CurrentUser?.IsWELRORAUser ?? false;
									await tester.ExecMethodAsync(methodCalibrationPreLift, true, false,
										isXYZTECuser).ConfigureAwait(false);

									Utils.ReportProgress("Pre-lift, GR&R measurement is not stored");
								}

								iviewmodeltestscreen.TestNr++;
								continue;
							}

							// Move to correct starting pos (happens in executemethod) and ensure position setting are right if motion is interrupted by an exception
							tester.GetPositionRaw(updateNowAndWait: true);

							// Start recording video
							if (cameraServiceUi != null)
							{
								await _tester.VideoRecorder.StartRecordingAsync(videoFilePath, cameraServiceUi).ConfigureAwait(false);
							}

							// Do the measurement (external inputs are evaluated in there)
							Tuple<bool, IMeasurement> tuple = null;
							// Multi-measurement methods return a list and never set tuple, so the
							// abort check after this block stops the loop after one iteration
							// unless NrOfRepeats is above 1 and ContinueRepetitionTestWhenAborted
							// is set. Results are handled only when the method is also an AOI
							// method.
							if (method is IMethodMultiMeasurement multiMeasurementMethod)
							{
								Stopwatch stopWatch = new Stopwatch();
								stopWatch.Start();
								List<IMeasurement> measurements = await multiMeasurementMethod.ExecAsync(tester, tester.MeasurementUnit).ConfigureAwait(false);
								stopWatch.Stop();
								Utils.ReportProgress($"Test finished in {stopWatch.ElapsedMilliseconds} [msec]");
								if (method is IMethodAOI aoiMethod)
								{
									if (measurements != null)
									{
										// The evaluator is applied to AOI measurements only for
										// methods with custom measurement parameters, before they
										// are numbered and saved.
										if (aoiMethod is IMethodWithCustomMeasurementParameters)
										{
											foreach (IMeasurementAOI measurementAOI in measurements.OfType<IMeasurementAOI>())
											{
												measurementAOI.Evaluate(_evaluator);
											}
										}
										await ProcessMeasurementResults(measurements, iviewmodeltestscreen).ConfigureAwait(false);
									}
									else
									{
										// With no measurements, the AOI picture is kept by copying
										// it into the picture directory under a timestamp name
										// with the source file's extension; File.Copy throws if
										// that name already exists.
										string src = aoiMethod.PicturePathFileName;
										string dest = Path.Combine(ApplicationDirectories.PictureDir, Utils.FormatDateTimeForFileName(DateTime.Now));
										dest = Path.ChangeExtension(dest, Path.GetExtension(src));
										Trace.WriteLine($"File.Copy('{src}', '{dest}')");
										File.Copy(src, dest);
									}
								}
							}
							else
							{
								bool isXYZTECuser = DataProviderSettings.CurrentUser?.IsWELRORAUser ?? false;
								tuple = await tester.ExecMethodAsync(method, _evaluator, isXYZTECuser).ConfigureAwait(false);

								// A null tuple means the method produced no result; its
								// TestMessage is reported and the repeat loop ends.
								if (tuple == null)
								{
									Utils.ReportProgress(method.TestMessage);
									break;
								}
								// A retest takes over the failed measurement's sample and sequence
								// numbers; a non-zero sample number makes ProcessMeasurementResult
								// skip its own numbering.
								if (failedMeasurement != null)
								{
									tuple.Item2.SampleNr = failedMeasurement.SampleNr;
									tuple.Item2.SequenceNr = failedMeasurement.SequenceNr;
								}
							}

							// Stop recording video
							if (cameraServiceUi != null)
							{
								await _tester.VideoRecorder.StopRecordingAsync(cameraServiceUi).ConfigureAwait(false);
							}

							// Process the measurement data (store in db and file, display line chart)
							IMeasurement measurement = tuple?.Item2;
							if (measurement != null)
							{
								await ProcessMeasurementResult(measurement, iviewmodeltestscreen).ConfigureAwait(false);
								if (MeasurementAccepted)
								{
									if (cameraServiceUi != null)
									{
										// Any earlier video with the same suggested name is
										// deleted first, because File.Move does not overwrite;
										// File.Delete does nothing when the file is absent.
										string destFilePath = BaseMeasurement.SuggestFileName(ApplicationDirectories.PictureDir, measurement.SampleNr, measurement.SequenceNr, ".avi");
										File.Delete(destFilePath);
										File.Move(videoFilePath, destFilePath);
									}
									Utils.ReportProgress(string.IsNullOrEmpty(method.TestMessage)
										? "Measurement finished successfully. Measurement will be stored."
										: method.TestMessage);
								}
							}

							// Runs after every iteration, whether the measurement was accepted,
							// rejected or absent.
							PerformAutoReplace();
							stopwatch.Stop();
							// No result or an aborted result ends the loop for a single test, or
							// when the setting to continue after an abort is off; otherwise the
							// loop continues with the next repeat.
							if (tuple?.Item2 == null || tuple.Item2.Ex is AbortedException)
							{
								Utils.ReportProgress(method.TestMessage);
								if (iviewmodeltestscreen.NrOfRepeats == 1 || !DataProviderSettings.ContinueRepetitionTestWhenAborted)
								{
									break;
								}
							}

							tuple = null;
							measurement = null;
							iviewmodeltestscreen.TestNr++;
						}

						if (iviewmodeltestscreen.NrOfRepeats > 1)
						{
							Trace.WriteLine(string.Format("{0} ended after {1} of {2} tests (including prelifts)",
								nameof(ExecuteMeasurementMethodSafeAsync), 1 + iviewmodeltestscreen.TestNr,
								iviewmodeltestscreen.NrOfRepeats));
						}

						// After a GR&R series the calibration method, the test counter and the
						// method parameters are reset so the next series starts clean.
						if (iviewmodeltestscreen.GrrMode)
						{
							if (method is IMethodCalibration methodCalibration1)
							{
								methodCalibration1.Init();
							}

							iviewmodeltestscreen.TestNr = 0;
							method.ResetParameters();
						}

						cameraServiceUi = null;
						videoFilePath = null;
					}
					else
					{
						Trace.WriteLine("No method selected!");
					}
				}
				finally
				{
					// Errors while unclamping or moving back are reported but not rethrown, so
					// they cannot replace an exception already leaving the try block.
					try
					{
						_tester.ClampTool(false);
						if (_tester.CurrentStagePosition != cameraStagePosition)
						{
							tester.ToStagePosition(cameraStagePosition);
						}
					}
					catch (Exception e)
					{
						Utils.HandleException(e, false);
					}
				}
			}
		}
		/// <summary>
		/// Uses the method from the last DoTest; methods without auto-replace are left alone.
		/// </summary>
		private void PerformAutoReplace()
		{
			if (_method is IMethodWithAutoReplace methodAutoReplace)
			{
				methodAutoReplace.PerformAutoReplace(_tester);
			}
		}

		/// <summary>
		/// Only an open sample (no EndDateTime) is exported, with its measurements read from the
		/// database. EndDateTime is checked again before closing, so a sample closed during the
		/// export is not closed twice.
		/// </summary>
		private void CloseSampleAndExport(ISPCSample sample)
		{
			if (sample.EndDateTime == null)
			{
				List<ISPCMeasurement> measurements = DataProviderInterface.GetSPCMeasurementsForSampleNr(sample.SampleNr, null)?.ToList();
				ExportServices.PerformSampleExport(sample, measurements);
			}
			if (sample.EndDateTime == null)
			{
				DataProviderInterface.CloseSPCSample(sample);
			}
		}

		/// <summary>
		/// Looks up the sample by number and then closes and exports it like the overload above.
		/// </summary>
		private void CloseSampleAndExport(int sampleNr)
		{
			ISPCSample sample = DataProviderInterface.TryGetSPCSampleFromNr(sampleNr);
			CloseSampleAndExport(sample);
		}

		/// <summary> Close the sample and if the measurements are from a real method also do the export</summary>
		public void CloseSample(ISPCSample sample, IViewModelTestScreen iviewmodeltestscreen)
		{
			if (sample == null)
			{
				return;
			}
			// In GR&R mode the sample is closed without export.
			if (iviewmodeltestscreen.GrrMode == false)
			{
				CloseSampleAndExport(sample);
			}
			else
			{
				DataProviderInterface.CloseSPCSample(sample);
			}
		}
		
		/// <summary>
		/// Batch counterpart of ProcessMeasurementResult. In automation mode or with no
		/// measurements it returns without saving anything. Otherwise it finds or creates an open
		/// sample, closes a fixed-size sample that the batch would overflow, numbers the batch
		/// after the sample's last measurement and saves it.
		/// </summary>
		private async Task ProcessMeasurementResults(List<IMeasurement> measurements, IViewModelTestScreen iviewmodeltestscreen)
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			if (iviewmodeltestscreen.AutomationMode)
			{
				return;
			}
			if (measurements == null || measurements.Count == 0)
			{
				return;
			}

			// Without a selected open sample, the latest open sample for this method and form (or
			// sensor in GR&R mode) is looked up; if none exists, a new sample is created below.
			if (iviewmodeltestscreen.SelectedSPCSample == null || iviewmodeltestscreen.SelectedSPCSample.EndDateTime != null)
			{
				//Make sure we have a sample if an open sample exists
				await GetLatestSampleNr(mustBeOpen: true, viewmodeltestscreen: iviewmodeltestscreen).ConfigureAwait(false);
			}
			bool createNewSample = iviewmodeltestscreen.SelectedSPCSample == null;
			int nrFixedMeasurements = -1;
			// Check if fixed number of measurements is selected
			IMethod firstMethod = ((IMeasurementRequiringBondTester)measurements.FirstOrDefault()).Method;
			if (firstMethod != null && firstMethod.FixedSampleSize)
			{
				nrFixedMeasurements = firstMethod.SampleSize;
			}
			if (iviewmodeltestscreen.SelectedSPCSample != null && nrFixedMeasurements > -1)
			{
				TaskServices.PerformInvokeDispatcherAction(() =>
				{
					int measurementsInSample = DataProviderInterface.CountMeasurementsforSampleNr(iviewmodeltestscreen.SelectedSPCSample.SampleNr);
					// Closes the sample when adding the whole batch would exceed the limit:
					// SampleSize 10 with 8 stored and 3 new gives 10 < 11, so a new sample is
					// started; with 2 new, 10 < 10 is false and the sample is kept.
					if (nrFixedMeasurements < measurementsInSample + measurements.Count) // Sample limit reached
					{
						CloseSample(iviewmodeltestscreen.SelectedSPCSample, iviewmodeltestscreen);
						Utils.ReportProgress($"Work sample closed. Method setting fixed number of measurements is enabled and number of measurements {measurementsInSample} above or equal to sample size {nrFixedMeasurements}. A new sample will be created.");
						createNewSample = true;
					}
				}, "ProcessMeasurementResults");
			}
			// Create new sample when needed
			if (createNewSample)
			{
				await iviewmodeltestscreen.NewSample().ConfigureAwait(false);
			}

			if (iviewmodeltestscreen.SelectedSPCSample != null)
			{
				// Only add last result number if this sample is not closed
				if (iviewmodeltestscreen.SelectedSPCSample.EndDate == null)
				{
					// Numbers continue after the sample's last stored measurement: last 7 and
					// three measurements give 8, 9 and 10.
					int sequence = 0;
					TaskServices.PerformInvokeDispatcherAction(() =>
					{
						sequence = DataProviderInterface.GetLastMeasurementNr(iviewmodeltestscreen.SelectedSPCSample.SampleNr);
					}, nameof(ProcessMeasurementResult));

					foreach (IMeasurement measure in measurements)
					{
						measure.SampleNr = iviewmodeltestscreen.SelectedSPCSample.SampleNr;
						measure.SequenceNr = ++sequence;
					}
				}
			}
		
			// Saving happens even when no open sample was available for numbering.
			await SaveMeasurements(measurements, iviewmodeltestscreen).ConfigureAwait(false);
			sw.Stop();
			Trace.WriteLine($"Saving {measurements?.Count} measurements took {sw.ElapsedMilliseconds} [msec]");
			Utils.ReportProgress($"{measurements?.Count} measurement(s) saved");
		}

		/// <summary>
		/// Stores one measurement in the right sample. It finds or creates an open sample, closes
		/// it when the fixed size is reached or the OCAP pass condition is met, assigns sample and
		/// sequence numbers, saves and grades, then copies or takes pictures and exports when the
		/// measurement is accepted.
		/// </summary>
		private async Task ProcessMeasurementResult(IMeasurement measurement, IViewModelTestScreen iviewmodeltestscreen)
		{
			if (measurement == null)
			{
				return;
			}
			// In automation mode a measurement without a sample number is neither numbered nor
			// saved.
			if (iviewmodeltestscreen.AutomationMode && measurement.SampleNr == 0)
			{
				return;
			}

			measurement.User = DataProviderSettings.CurrentUser;

			if (iviewmodeltestscreen.SelectedSPCSample == null || iviewmodeltestscreen.SelectedSPCSample.EndDateTime != null)
			{ 
				await GetLatestSampleNr(mustBeOpen: true, viewmodeltestscreen: iviewmodeltestscreen).ConfigureAwait(false);
			}
			bool createNewSample = iviewmodeltestscreen.SelectedSPCSample == null;
			int nrFixedMeasurements = -1;
			// Check if fixed number of measurements is selected
			if (measurement.Method?.FixedSampleSize == true)
			{
				nrFixedMeasurements = measurement.Method.SampleSize;
			}
			
			if (iviewmodeltestscreen.SelectedSPCSample != null)
			{
				if (nrFixedMeasurements > -1) // Fixed number of measurements
				{	
					TaskServices.PerformInvokeDispatcherAction(() =>
					{
						int measurementsInSample = DataProviderInterface.CountMeasurementsforSampleNr(iviewmodeltestscreen.SelectedSPCSample.SampleNr);
						// Uses <= because the new measurement is not yet counted: SampleSize 10
						// with 10 stored closes the sample, with 9 stored it is kept.
						if (nrFixedMeasurements <= measurementsInSample) // Sample limit reached
						{
							CloseSample(iviewmodeltestscreen.SelectedSPCSample, iviewmodeltestscreen);
							Utils.ReportProgress($"Work sample closed. Method setting fixed number of measurements is enabled and number of measurements {measurementsInSample} above or equal to sample size {nrFixedMeasurements}. A new sample will be created.");
							createNewSample = true;
						}
					}, nameof(ProcessMeasurementResult));
				}

				// Determine when an OCAP is done based on a Pass result
				if (measurement.Method.OCAPConditionOkay())
				{
					TaskServices.PerformInvokeDispatcherAction(() =>
					{
						// An OCAP pass closes the sample directly, without the export done by
						// CloseSample.
						DataProviderInterface.CloseSPCSample(iviewmodeltestscreen.SelectedSPCSample);
					}, nameof(ProcessMeasurementResult));

					Utils.ReportProgress("Work sample closed. Sufficient measurements are a Pass");
					createNewSample = true;
				}
			}

			// Create new sample when needed
			if (createNewSample)
			{ 
				await iviewmodeltestscreen.NewSample().ConfigureAwait(false);
				// A new sample starts empty, so the next number is looked up from the database
				// again.
				_lastSequenceNr = 0;
			}
			
			if (iviewmodeltestscreen.SelectedSPCSample != null)
			{
				// Only measurements without a sample number are numbered; retests keep the numbers
				// copied from the failed measurement.
				if (iviewmodeltestscreen.SelectedSPCSample.EndDateTime == null && measurement.SampleNr == 0)
				{
					Utils.ReportProgress("storing data");
					measurement.SampleNr = iviewmodeltestscreen.SelectedSPCSample.SampleNr;
					// The database is read only for the first measurement of a run or sample, and
					// in GR&R mode always. With 4 stored, the first measurement gets 5 and the
					// next gets 6 from the local counter without a lookup.
					if (_lastSequenceNr == 0 || iviewmodeltestscreen.GrrMode)
					{
						TaskServices.PerformInvokeDispatcherAction(() =>
						{
							_lastSequenceNr = DataProviderInterface.GetLastMeasurementNr(iviewmodeltestscreen.SelectedSPCSample.SampleNr);
						}, nameof(ProcessMeasurementResult));
					}

					_lastSequenceNr++;
					measurement.SequenceNr = _lastSequenceNr;
					await iviewmodeltestscreen.ProcessMeasurement(measurement).ConfigureAwait(false);
				}
			}

			// Both picture options also require the test screen's picture-after-measurement
			// switch.
			bool takePictureOfFailedMeasurements =
				iviewmodeltestscreen.EnableTakePictureAfterMeasurement &&
				DataProviderSettings.TakePictureOfFailedMeasurements;
			bool takePictureOfAllMeasurements =
				iviewmodeltestscreen.EnableTakePictureAfterMeasurement &&
				DataProviderSettings.TakePictureOfAllMeasurements;
			await IsMethodGradable(measurement.Method).ConfigureAwait(false)	;
			bool pictureTaken = false;
			ISPCMeasurement meas = null;
			// Saving also grades the measurement and sets MeasurementAccepted, which decides
			// everything below.
			meas = await SaveMeasurement(measurement, iviewmodeltestscreen).ConfigureAwait(false);
			if (MeasurementAccepted)
			{
				// The picture taken before the test is copied from its temporary path to the
				// measurement's picture file; File.Copy throws if that file already exists.
				if (((IMethodRequiringBondTester)measurement.Method).MakePictureBeforeTest)
				{
					string pictureFilePathName = PictureService.GetTemporaryMeasurementPictureFilePath();
					if (File.Exists(pictureFilePathName))
					{
						string fileName = PictureService.GetMeasurementFileName(meas, MachineParameters.PictureDir);
						File.Copy(pictureFilePathName, fileName);
						pictureTaken = true;
					}
				}

				// An after-test picture is taken for every measurement when that option is on or
				// the method asks for it; otherwise only for failed measurements when that option
				// is on.
				if (takePictureOfAllMeasurements ||
					((IMethodRequiringBondTester)measurement.Method).MakePictureAfterTest)
				{
					await TakePictureAfterTestAsync(meas, measurement).ConfigureAwait(false);
					pictureTaken = true;
				}
				else if (takePictureOfFailedMeasurements && MeasurementHasFailed(measurement, meas))
				{
					await TakePictureAfterTestAsync(meas, measurement).ConfigureAwait(false);
					pictureTaken = true;
				}

				ExportServices.PerformMeasurementExport(new List<ISPCMeasurement> { meas });
			}
			// Refreshes the stored measurement and the screen's pictures on the dispatcher only
			// when a picture was added.
			if (pictureTaken)
			{
				TaskServices.PerformInvokeDispatcherAction(() =>
				{
					meas.UpdateAfterPictureChanged();
					iviewmodeltestscreen.UpdatePicturesForSPCMeasurementAfterAdd(meas);
				}, $"{nameof(TesterServices)}.{nameof(ProcessMeasurementResult)}, update after picture changed");
			}
		}

		/// <summary>
		/// Sets SelectedSPCSample to the latest sample (open only, if mustBeOpen) for this tester,
		/// keyed by the active sensor's serial number in GR&amp;R mode, or by method and form
		/// number otherwise. With no sensor in GR&amp;R mode, or no method, the selection is left
		/// as it was. Errors are reported, not thrown.
		/// </summary>
		private async Task GetLatestSampleNr(bool mustBeOpen, IViewModelTestScreen viewmodeltestscreen)
		{
			try
			{
				string testerSerialNr = _tester?.SerialNumber;
				if (viewmodeltestscreen.GrrMode)
				{
					ISensorAssembly sensorAssembly = _tester.CurrentlyActiveSensorAssembly;
					if (sensorAssembly?.Sensor is ISensor sensor)
					{
						TaskServices.PerformInvokeDispatcherAction(() =>
						{
							if (mustBeOpen)
							{
								viewmodeltestscreen.SelectedSPCSample = DataProviderInterface.GetLatestOpenSPCSampleforGRR(sensor.SerialNumber, testerSerialNr);
							}
							else
							{
								viewmodeltestscreen.SelectedSPCSample = DataProviderInterface.GetLatestSPCSampleforGRR(sensor.SerialNumber, testerSerialNr);
							}
						}, nameof(GetLatestSampleNr));
					}
				}
				else if (_method != null)
				{
					TaskServices.PerformInvokeDispatcherAction(() =>
					{
						if (mustBeOpen)
						{
							viewmodeltestscreen.SelectedSPCSample = DataProviderInterface.GetLatestOpenSPCSampleforMethodandForm(_method.Nr, viewmodeltestscreen.FormNr, testerSerialNr);
						}
						else
						{
							viewmodeltestscreen.SelectedSPCSample = DataProviderInterface.GetLatestSPCSampleforMethodandForm(_method.Nr, viewmodeltestscreen.FormNr, testerSerialNr);
						}
					}, nameof(GetLatestSampleNr));
				}
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
		}

		/// <summary>
		/// Saves a batch in one database call, then copies AOI result images, exports, and adds the
		/// rows to the screen. Only the first measurement's method is checked; a missing method,
		/// warnings or result definitions return null without saving. The correlation factor is
		/// corrFactor when given, otherwise the method's ForceCorrelation.
		/// </summary>
		public async Task<List<ISPCMeasurement>> SaveMeasurements(List<IMeasurement> iMeasurements,
			IViewModelTestScreen iviewmodeltestscreen, double? corrFactor = null, int? automationNr = null,
			int? runNr = null, bool export = true, string matrixLocationsIdentifier = null)
		{
			IMachineParameters machineParameters = SPCModel.GetMachineParameters();

			string callingfunction = Utils45.GetNameOfCallingFunction(nameof(SaveMeasurements));

			if (iMeasurements == null || iMeasurements.Count == 0)
			{
				Trace.WriteLine($"{callingfunction}, measurements is null or does not contain any measurements");
				return null;
			}

			var firstMeas = iMeasurements.FirstOrDefault();
			IMethod measMethod = ((IMeasurementRequiringBondTester)firstMeas).Method;
			if (measMethod == null)
			{
				Trace.WriteLine($"{callingfunction}, first measurements method with sample number {firstMeas.SampleNr} is null, method cannot be null");
				return null;
			}

			if (measMethod.SPCWarnings == null)
			{
				Trace.WriteLine($"{callingfunction}, spcwarnings is null for first measurements method with sample number {firstMeas.SampleNr}, spcwarnings cannot be null");
				return null;
			}

			if (measMethod.TestResultDefinitions == null)
			{
				Trace.WriteLine($"{callingfunction}, definitions is null for first measurements method with sample number {firstMeas.SampleNr}, definitions cannot be null");
				return null;
			}

			IList<ISPCMeasurement> spcMeasurements = null;
			TaskServices.PerformInvokeDispatcherAction(() =>
			{
				// Save measuremens in database
				double correlationFactor = corrFactor ?? (measMethod as IMethodRequiringBondTester).ForceCorrelation;
				spcMeasurements = DataProviderInterface.SPCMeasurementsSave(iMeasurements, null, iviewmodeltestscreen.GrrMode,
					correlationFactor, export, automationNr, runNr, matrixLocationsIdentifier);
			}, nameof(SaveMeasurements));

			// Store picture
			if (spcMeasurements != null && spcMeasurements.Count > 0)
			{
				// For AOI methods with multiple objects, one result image is copied, for the first
				// saved row; otherwise one is copied for each row.
				if (measMethod is IMethodAOI aoiMethod)
				{
					foreach (ISPCMeasurement spcMeasurement in spcMeasurements)
					{
						if (aoiMethod.MultipleObjects)
						{
							aoiMethod.CopyResultImage(ApplicationDirectories.PictureDir, spcMeasurement.SampleNr, spcMeasurement.MeasurementNr);
							break;
						}
						aoiMethod.CopyResultImage(ApplicationDirectories.PictureDir, spcMeasurement.SampleNr, spcMeasurement.MeasurementNr);
					}
				}
			}
			if (spcMeasurements != null)
			{
				List<ISPCMeasurement> spcMeasurementsAsList = spcMeasurements.ToList();
				ExportServices.PerformMeasurementExport(spcMeasurementsAsList);
				// A multi-object AOI batch fills its sample, so the sample is closed and exported
				// right after saving.
				if (measMethod is IMethodAOI aoiMethod1 && aoiMethod1.MultipleObjects)
				{
					TaskServices.PerformInvokeDispatcherAction(() => { CloseSampleAndExport(firstMeas.SampleNr); }, nameof(SaveMeasurements));
				}

				iviewmodeltestscreen.AddNewMeasurements(spcMeasurements);

				return spcMeasurementsAsList;
			}

			return null;
		}

		/// <summary>
		/// Saves and grades one measurement and returns the database row, or null when validation
		/// fails, the values are a reject or an exception occurs. The returned row may belong to a
		/// measurement that grading rejected and deleted; MeasurementAccepted tells the two cases
		/// apart.
		/// </summary>
		public async Task<ISPCMeasurement> SaveMeasurement(IMeasurement measurement, IViewModelTestScreen iviewmodeltestscreen, double? corrFactor = null, int? automationNr = null, int? runNr = null, bool export = true, string matrixLocationsIdentifier = null)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			double loadtime = stopwatch.ElapsedMilliseconds;
			string callingfunction = Utils45.GetNameOfCallingFunction(nameof(SaveMeasurement));
			if (measurement == null)
			{
				Trace.WriteLine($"{callingfunction}(measurement is null)");
				return null;
			}

			IMethod measmethod = ((IMeasurementRequiringBondTester)measurement).Method;
			if (measmethod == null)
			{
				Trace.WriteLine($"{callingfunction}(measurement method is null, {measurement.SampleNr})");
				return null;
			}

			SPCWarnings spcwarnings = measmethod.SPCWarnings;
			if (spcwarnings == null)
			{
				Trace.WriteLine($"{callingfunction}(spcwarnings is null, {measurement.SampleNr})");
				return null;
			}

			if (measmethod.TestResultDefinitions == null)
			{
				Trace.WriteLine($"{callingfunction}(definitions is null, {measurement.SampleNr})");
				return null;
			}

			List<ITestResult> results = measurement.TestResults;
			if (results == null)
			{
				Trace.WriteLine($"{callingfunction}(results is null, {measurement.SampleNr})");
				return null;
			}

			try
			{
				string warningname = string.Empty;
				string measremark = string.Empty;

				double correlationFactor = corrFactor ?? (measmethod as IMethodRequiringBondTester).ForceCorrelation;
				// A reject is never written to the database. Unless it is a skip, _lastSequenceNr
				// is lowered so the next measurement reuses the number: one numbered 5 and
				// rejected leaves the counter at 4, and the next gets 5 again.
				if (spcwarnings.CheckIfValuesAreReject(results, correlationFactor,
						DataProviderSettings.CurrentUser, out warningname, out bool skipmeasurement))
				{
					SystemSounds.Exclamation.Play();
					Utils.ReportProgress(warningname);
					if (skipmeasurement == false && _lastSequenceNr > 0)
					{
						_lastSequenceNr--;
					}

					MeasurementAccepted = false;
					MeasurementSkipped = skipmeasurement;
					return null;
				}

				ISPCMeasurement meas = null;
				double factor = 0;
				bool remark = false;
				bool block = false;
				bool fail = false;
				string pathName = null;

				TaskServices.PerformInvokeDispatcherAction(() =>
				{
					int lastsequencenr = DataProviderInterface.GetLastMeasurementNr(measurement.SampleNr);
					Trace.WriteLine(
						$"{callingfunction}, current sample number {measurement.SampleNr}, current measurement number {measurement.SequenceNr}, last sequence number {lastsequencenr}.");
					// The sequence number is made to follow the database: an empty sample forces
					// 1, and a number already used is moved past the last one, e.g. last 7 and
					// proposed 5 becomes 8.
					if (lastsequencenr == 0)
					{
						//New sample start at 1
						if (measurement.SequenceNr != 1)
						{
							measurement.SequenceNr = 1;
							Trace.WriteLine(
								$"{callingfunction}. For sample number {measurement.SampleNr}, no measurements are available. Sequence number adjusted to {measurement.SequenceNr}.");
						}
					}
					else if (measurement.SequenceNr <= lastsequencenr)
					{
						measurement.SequenceNr = lastsequencenr + 1;
						Trace.WriteLine(
							$"{callingfunction}. For sample number {measurement.SampleNr}, the sequence number {lastsequencenr} is already available. Sequence number set to {measurement.SequenceNr}.");
					}

					// Save measurement in database
					meas = DataProviderInterface.SPCMeasurementSave(measurement, null, iviewmodeltestscreen.GrrMode,
						correlationFactor, export, automationNr, runNr, matrixLocationsIdentifier);
					
					
					if (meas != null)
					{
						// Get correlation factor
						factor = DataProviderInterface.GetSPCCorrelationFactor(meas);

						// Measurements that carry an exception skip the forced-remark check and
						// are stored disabled, with the exception message as remark.
						if (measurement.Ex == null)
						{
							// Check if measurement remark must be forced
							remark = spcwarnings.CheckIfValuesForceRemark(results, factor, out warningname);
						}
						else
						{
							meas.Disabled = true;
							meas.Remark = measurement.Ex.Message;
						}

						// A null user counts as a non-engineer, so the operator lock check runs.
						bool currentUserIsEngineer = DataProviderSettings.CurrentUser?.IsEngineer ?? false;
						if (!currentUserIsEngineer)
						{
							// Check if test result details must be locked for operator
							block = spcwarnings.CheckIfValuesUnlockByEngineer(results, factor);
						}

						if (results != null && results.Count > 0)
						{
							fail = spcwarnings.CheckIfValuesAreFail(results, factor);
							if (!fail)
							{
								(measmethod as BaseMethod).AddPassedMeasurements();
							}
						}

						if (measmethod is IMethodCalibration methodCalibration)
						{
							methodCalibration.GetComparerAndWeighset(out double comparer, out string unit, out double weightset);
							// Calibration comparers are stored scaled by the weight set, and the
							// sample gets the unit as remark if it has none yet.
							meas.Comparer = comparer * weightset;
							if (iviewmodeltestscreen.SelectedSPCSample.Remark == null)
							{
								iviewmodeltestscreen.SelectedSPCSample.Remark = unit;
							}
						}
						
						// Result path used by the post-measurement action below.
						pathName = BaseMeasurement.SuggestPathNameMeasurement(ApplicationDirectories.ResultsDir,
							meas.SampleNr, meas.MeasurementNr);

						DataProviderInterface.Save();
					}
					else
					{
						Trace.WriteLine($"{callingfunction}(database measurement is null, {measurement.SampleNr})");
					}
				}, $"{nameof(SaveMeasurement)}, saved in database, get correlation factor and save details");

				if (meas != null)
				{
					if (block)
					{
						TaskServices.PerformInvokeDispatcherAction(() =>
						{
							// Operator lock: the remark obtained here becomes the starting remark
							// for the prompts below.
							measremark = SPCWarningServices.PerformBlockForOperators();
						}, nameof(TesterServices) + "." + callingfunction + ", perform operator block for measurement remark");
					}
					string progressinfo = "";
					try
					{
						// Apply post measurement action
						IPostMeasurementAction action = DataProviderSettings.PostMeasurementAction;
						if (action != null)
						{
							try
							{
								action.Apply(pathName, measurement, DataProviderSettings.CompressMeasurementFiles);
							}
							catch (Exception e)
							{
								Utils.HandleException(e, false);
							}
						}

						// Perform grading to determine remark and to display chart
						MeasurementAccepted = await PerformGrading(meas, measurement, iviewmodeltestscreen);
						if (MeasurementAccepted)
						{
							// Copy result image if required
							if (measmethod is IMethodAOI aoiMethod)
							{
								aoiMethod.CopyResultImage(DataProviderSettings.PictureDir, meas.SampleNr,
									meas.MeasurementNr);
							}

							if (!remark)
							{
								// A result code whose action is the remark action forces a remark,
								// even when no SPC warning did.
								var action_remark = ResultcodeActions.AvailableResultcodeActions.Find((a) =>
									a.ActionName == Resources.ResultcodeActionRemark);

								if (meas.SPCResultcode?.Action == action_remark.ActionNr)
								{
									remark = true;
								}
							}

							

							// With an SPC warning the user is always asked for a remark; without
							// one, only when the stored row has no remark yet.
							if (remark)
							{
								if (string.IsNullOrEmpty(warningname))
								{
									if (string.IsNullOrEmpty(meas.Remark))
									{
										measremark = await GetRemark(measremark, Resources.TestServices_Measurement_Remark,
											string.Format(Resources.TestServices_Measurement_Remark_Grading,
												meas.SPCResultcode.CodeName)).ConfigureAwait(false);
									}
								}
								else
								{
									measremark = await GetRemark(measremark, Resources.TestServices_Measurement_Remark,
										string.Format(Resources.TestServices_Measurement_Remark_SPCWarning,
											warningname)).ConfigureAwait(false);
								}
							}

							if (!string.IsNullOrWhiteSpace(measremark))
							{
								meas.Remark = measremark;
								measurement.Remark = measremark;
							}

							iviewmodeltestscreen.AddNewMeasurement(meas);
						}
						else
						{
							// Measurement has been rejected by grading rule, so delete from database
							TaskServices.PerformInvokeDispatcherAction(() =>
							{
								if (iviewmodeltestscreen.SelectedSPCSample != null &&
									meas.SampleNr == iviewmodeltestscreen.SelectedSPCSample.SampleNr)
								{
									DataProviderInterface.DeleteSPCMeasurement(meas, true);
								}
								else
								{
									DataProviderInterface.DeleteSPCMeasurement(meas, false);
								}
							}, callingfunction + ", measurement not accepted, delete from database");

							progressinfo = "Grading action reject, measurement not saved!";
						}
					}
					catch (Exception e)
					{
						Utils.HandleException(e, false);
					}

					// Stays empty when the measurement was accepted or grading threw.
					Utils.ReportProgress(progressinfo);
				}

				return meas;
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
				return null;
			}
		}

		/// <summary>
		/// A measurement fails when the machine result code rejects or the SPC fail check is true.
		/// With percentages, reject applies only when the row's percentage is below the threshold;
		/// without, a reject action always fails. It uses MachineParameters.ResultCode, not the
		/// row's own result code.
		/// </summary>
		private bool MeasurementHasFailed(IMeasurement measurement, ISPCMeasurement meas)
		{
			bool resultCodeHasFailed = false;
			bool testHasFailed = false;
			// A test is failed when the resultcode action is reject or the testresult is detected as a fail
			ISPCResultcode resultCode = MachineParameters.ResultCode;
			if (resultCode != null)
			{
				if (resultCode.UsePercentage)
				{
					if (resultCode.Action == ResultcodeActionReject)
					{
						if (meas.ResultcodePercentage < resultCode.Threshold)
						{
							resultCodeHasFailed = true;
						}
					}
				}
				else
				{
					resultCodeHasFailed = resultCode.Action == ResultcodeActionReject;
				}
			}

			// The correlation factor is read from the saved row, as in SaveMeasurement.
			double correlationFactor = DataProviderInterface.GetSPCCorrelationFactor(meas);
			IMethod measmethod = ((IMeasurementRequiringBondTester)measurement).Method;
			if (measmethod != null)
			{
				SPCWarnings spcwarnings = measmethod.SPCWarnings;
				if (spcwarnings != null)
				{
					testHasFailed = spcwarnings.CheckIfValuesAreFail(measurement.TestResults, correlationFactor);
				}
			}

			if (resultCodeHasFailed | testHasFailed)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Takes an after-measurement picture for one measurement at the tester's picture stage
		/// position. Errors are reported and not rethrown; a missing camera is reported only the
		/// first time.
		/// </summary>
		private async Task TakePictureAfterTestAsync(ISPCMeasurement spcmeasurement, IMeasurement measurement)
		{
			Initialise();
			try
			{
				Dictionary<ISPCMeasurement, IMeasurement> measurements = new Dictionary<ISPCMeasurement, IMeasurement>();
				measurements.Add(spcmeasurement, measurement);
				await PictureService.TakePictureAsync(measurements, _tester, _method, _tester
						.StagePositionForPicturesAfterMeasurement, null)
					.ConfigureAwait(false);
			}
			catch (NoCameraAssignedException e)
			{
				if (++_nrOfNoCameraAssignedExceptions <= 1)
				{
					Utils.HandleException(e, false);
				}
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
		}

		/// <summary>
		/// True only when the method exists in the SPC database with a result code group number
		/// above 0.
		/// </summary>
		private async Task<bool> IsMethodGradable(IMethod method)
		{
			if (method != null)
			{
				ISPCMethods spcMethod = null;
				TaskServices.PerformInvokeDispatcherAction(() =>
				{
					spcMethod = DataProviderInterface.GetSPCMethodByNumber(method.Nr);
				}, nameof(IsMethodGradable));
				if (spcMethod != null)
				{
					if (spcMethod.ResultcodeGroupNr > 0)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// Shows the remark dialog until a non-blank remark exists, so cancelling only shows the
		/// dialog again; when currentRemark is already non-blank, it is shown once and may be left
		/// unchanged. The programmable joystick commands are remembered and restored around the
		/// dialog.
		/// </summary>
		public string PerformGetRemark(string currentRemark, string title, string additionalInfo)
		{
			Initialise();
			_tester.GetJoystickButtonFuctionalityHandler().WrapAroundRememberingProgrammableJoystickCommands(() =>
			{
				do
				{
					var remarCommandHandler = new ViewModelRemark(currentRemark, title, additionalInfo, _tester);

					UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowRemark(remarCommandHandler));
					if (remarCommandHandler.Confirmed)
					{
						currentRemark = remarCommandHandler.Remark;

					}
				}
				while (String.IsNullOrWhiteSpace(currentRemark));
			});
			return currentRemark;
		}
		
		/// <summary>
		/// Queues the dialog on the dispatcher and returns the remark once that action completes.
		/// </summary>
		private async Task<string> GetRemark(string currentRemark, string title, string additionalInfo)
		{
			await TaskServices.PerformQueueInvokeDispatcherAction(() =>
			{
				currentRemark = PerformGetRemark(currentRemark, title, additionalInfo);
			}, $"{nameof(TesterServices)}.{nameof(GetRemark)}");
			return currentRemark;
		}
		
		/// <summary>
		/// Grades one saved measurement on the dispatcher with joystick commands preserved; returns
		/// false when no tester is available, because the grading call is then skipped.
		/// </summary>
		private async Task<bool> PerformGrading(ISPCMeasurement meas, IMeasurement measresult, IViewModelTestScreen iviewmodeltestscreen)
		{
			Initialise();
			bool result = false;
			await TaskServices.PerformQueueInvokeDispatcherAction(() =>
			{
				_tester?.GetJoystickButtonFuctionalityHandler().WrapAroundRememberingProgrammableJoystickCommands(
					() =>
					{
						result = GradingServices.PerformGrading(null,
							meas, measresult, iviewmodeltestscreen,
							true,
							iviewmodeltestscreen.SelectedTestResultType);
					});
			}, $"{nameof(TesterServices)}.{nameof(PerformGrading)}");
			return result;
		}

	}
}
