/*
 * Grades SPC measurements. It picks a result code, and a percentage where the code uses one, for
 * each measurement. It shows the grading, percentage, remark and confirmation dialogs, applies the
 * code's action, and carries a regrade over to other selected measurements. It also loads and
 * saves the grading run settings as XML. PerformGrading, PerformGradingRun, GetGradingRunSettings
 * and ShowGradingOverviewWindow call Initialise to refresh the static collaborators from SPCModel
 * before using them. The chosen code and percentage live in the shared machine-parameters object,
 * which the dialogs and this code both read and write. PerformGrading copies those values onto the
 * measurement and onto its data-provider copy, then saves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.GradingOverview.UIServices;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
	public static class GradingServices
	{
		/// <summary>
		/// Shared static references, overwritten by every Initialise call. Private helpers such as
		/// SetResultCode and IsGradingRequired read them without initialising, so they rely on an
		/// earlier public entry point having done so.
		/// </summary>
		private static ITester _tester;
		private static ISPCDataProviderInterface _spcDataProviderInterface;
		private static ISPCDataProviderSettings _spcDataProviderSettings;
		private static IMachineParameters _machineParameters;
		private static IApplicationDirectories _applicationDirectories;
		private static IGradingWindowServices _gradingWindowServices;

		/// <summary>
		/// With an empty list nothing happens, not even Initialise. Otherwise the overview is
		/// shown, and afterwards the gradings held on the measurement objects are written back
		/// through the data provider.
		/// </summary>
		public static void ShowGradingOverviewWindow(IList<ISPCMeasurement> measurements, IList<ISPCResultcode> resultCodes, IMethod method, User currentUser, bool gradingAllowed)
		{
			if (measurements.Count > 0)
			{
				Initialise();
				IList<ISPCResultcodeGroup> resultcodeGroups = _spcDataProviderInterface.GetAllSPCResultcodeGroupsWithNone();
				new GradingOverviewUIService().ShowGradingOverview(measurements.ToList<ISPCMeasurementData>(), resultCodes, resultcodeGroups, method, currentUser, _applicationDirectories, gradingAllowed);
				_spcDataProviderInterface.UpdateSPCMeasurementGradings(measurements);
			}
		}

		public static void ShowGradingNotAllowedMessageBox()
		{
			Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), Resources.No_resultcode_group_selected_for_this_method_or_the_current_user_is_not_authorised_to_regrade_a_measurement, Resources.Authorisation_error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, false);
		}

		/// <summary>
		/// Shows the settings dialog modally under the tracked parent window. The caller should
		/// treat a false result as cancelled.
		/// </summary>
		public static bool ShowGradingRunSettingsWindow(GradingRunSettings gradingRunSettings, ITester tester)
		{
			ViewModelGradingRunSettings viewModel = new ViewModelGradingRunSettings(gradingRunSettings, tester);
			UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowGradingRunSettings(viewModel));
			return viewModel.Confirmed;
		}

		/// <summary>
		/// Fetches every collaborator again on each call, so whichever instances SPCModel currently
		/// returns are the ones used.
		/// </summary>
		private static void Initialise()
		{
			_tester = SPCModel.GetTester();
			_spcDataProviderInterface = SPCModel.GetSPCDataProviderInterface();
			_spcDataProviderSettings = SPCModel.GetSPCDataProviderSettings();
			_machineParameters = SPCModel.GetMachineParameters();
			_applicationDirectories = SPCModel.GetApplicationDirectories();
			_gradingWindowServices = SPCModel.GetGradingWindowServices();
		}

		/// <summary>
		/// Grades one measurement. It returns false only when a new measurement ends with a result
		/// code whose Action is 8. Every early exit, the normal end and any caught exception return
		/// true. A non-null codenr is matched against the group's codes by key number and skips the
		/// dialog when quick grading is on. A null codenr keeps the measurement's existing code.
		/// </summary>
		public static bool PerformGrading(byte? codenr, ISPCMeasurement meas, IMeasurement measresult, IViewModelTestScreen viewModelTestScreen, bool newmeas, TestResultType resultType)
		{
			ISPCResultcodeGroup rcgr;
			List<ISPCResultcode> resultCodes;
			IMethod methodSetting;
			ISPCMeasurement dbmeas;
			Initialise();
			if (meas == null)
			{
				return true;
			}
			try
			{
				IJoystickButtonFunctionalityHandler joystickButtonFunctionalityHandler = (_tester as ITesterSupportForEditingMethods).GetJoystickButtonFuctionalityHandler();
				resultCodes = viewModelTestScreen.ResultCodes;
				// For a new measurement, dbmeas is the same object as meas. For an existing one it
				// is the separately loaded record. Both are updated side by side from here on.
				dbmeas = meas;
				if (!newmeas)
				{
					dbmeas = _spcDataProviderInterface.GetSPCMeasurement(meas.SampleNr, meas.MeasurementNr);
				}
				// Only measurements with a sample that is still open (no EndDateTime) and a method
				// history are graded. A closed sample returns true without any change.
				if (meas.Sample == null || meas.Sample.EndDateTime != null || meas.MethodHistory == null)
				{
					return true;
				}
				ISPCMethodHistory methodHistory = meas.MethodHistory;
				if (methodHistory == null)
				{
					return true;
				}
				ISPCMethods spcMethods = _spcDataProviderInterface.GetSPCMethodByNumber(methodHistory.MethodNr);
				if (spcMethods == null)
				{
					return true;
				}
				// If the method has no result-code group, or the group can't be found, grading
				// stops here.
				rcgr = _spcDataProviderInterface.GetResultcodeGroupFromNr(spcMethods.ResultcodeGroupNr);
				if (rcgr == null)
				{
					return true;
				}
				Utils.ReportProgress("Grading measurement");
				// Prefers the method attached to the measurement result and falls back to the
				// stored setting for this method history.
				methodSetting = measresult.Method;
				if (methodSetting == null)
				{
					methodSetting = _spcDataProviderInterface.GetMethodSetting(methodHistory);
				}
				// The shared code is reset to the group's first code when none is set or when it
				// belongs to another group. Its percentage becomes 100 for a percentage code
				// without auto-grade. Otherwise it becomes null, and a null percentage later
				// triggers the percentage prompt.
				if (_machineParameters.ResultCode == null || _machineParameters.ResultCode.GroupNr != rcgr.GroupNr)
				{
					_machineParameters.ResultCode = _spcDataProviderInterface.GetFirstSPCResultCodeFromGroup(rcgr.GroupNr);
					if (_machineParameters.ResultCode != null)
					{
						if (_machineParameters.ResultCode.UsePercentage && !_machineParameters.ResultCode.UseAutoGrade)
						{
							_machineParameters.ResultcodePercentage = new byte?(100);
						}
						else
						{
							_machineParameters.ResultcodePercentage = null;
						}
					}
				}
				// Snapshot of the old values, used further down to decide whether anything must be
				// saved and how the statistics change.
				long? oldResultcodeNr = meas.ResultcodeIndex;
				byte? oldResultcodePercentage = meas.ResultcodePercentage;
				// Without a key, the shared code is looked up from the measurement's own index.
				// With a key, a matching code in the group replaces it, and an unknown key leaves
				// the current code unchanged.
				if (!codenr.HasValue)
				{
					long? resultcodeIndex = meas.ResultcodeIndex;
					if (resultcodeIndex != null && resultCodes != null)
					{
						_machineParameters.ResultCode = resultCodes.Find(Predicates.ByResultcodeIndexNr(resultcodeIndex.Value));
					}
				}
				else if (resultCodes != null)
				{
					ISPCResultcode res = resultCodes.Find(Predicates.ByResultcodeGroupandKeyNr(rcgr.GroupNr, codenr.Value));
					if (res != null)
					{
						_machineParameters.ResultCode = res;
					}
				}
				// The grading dialog opens when grading is required and either quick grading is
				// off or no key was given. With quick grading and a key, the shared code is
				// applied straight to both copies.
				if (IsGradingRequired(newmeas, meas, measresult, spcMethods, methodSetting))
				{
					if (!_spcDataProviderSettings.QuickGrading || !codenr.HasValue)
					{
						joystickButtonFunctionalityHandler.WrapAroundRememberingProgrammableJoystickCommands(delegate
						{
							UtilsParentWindowTracking.WrapAroundShowDialogWindow(_gradingWindowServices.GetGradingWindow(rcgr, resultCodes, _tester, meas, measresult, methodSetting, resultType, newmeas));
							// After an edit, the code object is reloaded from the measurement's
							// index. If the measurement still has no index, the shared code's
							// index is used instead.
							if (_gradingWindowServices.GradingWindowEdited)
							{
								long? resultcodeIndex2 = meas.ResultcodeIndex;
								if (resultcodeIndex2 == null && _machineParameters.ResultCode != null)
								{
									resultcodeIndex2 = new long?(_machineParameters.ResultCode.Index);
								}
								meas.SPCResultcode = _spcDataProviderInterface.GetSPCResultCodeByIndex(resultcodeIndex2.Value);
							}
						});
					}
					else if (_spcDataProviderSettings.QuickGrading && _machineParameters.ResultCode != null)
					{
						SetResultCode(meas, new long?(_machineParameters.ResultCode.Index));
						SetResultCode(dbmeas, new long?(_machineParameters.ResultCode.Index));
					}
				}
				else
				{
					// No grading is needed here. For an auto-result-code method, the method's
					// configured code replaces the shared one when it differs and resolves. The
					// result is then written onto dbmeas.
					if (spcMethods.AutoResultcode)
					{
						long? resultcodeIndex = spcMethods.ResultcodeIndex;
						if (resultcodeIndex != null && _machineParameters.ResultCode.Index != resultcodeIndex.Value)
						{
							ISPCResultcode spcResultCodeByIndex = _spcDataProviderInterface.GetSPCResultCodeByIndex(resultcodeIndex.Value);
							if (spcResultCodeByIndex != null)
							{
								_machineParameters.ResultCode = spcResultCodeByIndex;
							}
						}
					}
					dbmeas.ResultcodeIndex = new long?(_machineParameters.ResultCode.Index);
					dbmeas.SPCResultcode = _machineParameters.ResultCode;
				}
				// Lifted comparison: a null index on dbmeas compares as different from any code
				// index, so a measurement without a code also gets the shared code on both copies.
				if (dbmeas.ResultcodeIndex != _machineParameters.ResultCode.Index)
				{
					SetResultCode(dbmeas, new long?(_machineParameters.ResultCode.Index));
					SetResultCode(meas, new long?(_machineParameters.ResultCode.Index));
				}
				ISPCResultcode resultCode = _machineParameters.ResultCode;
				if (resultCode.UsePercentage)
				{
					// For an auto-grade code with a script, an existing halcon result image is
					// copied over the measurement's image file, replacing any earlier file.
					if (resultCode.UseAutoGrade && resultCode.AutoGradeScript != null)
					{
						string halconImageFilePath = Path.Combine(_applicationDirectories.HalconDir, "halconresult.png");
						if (File.Exists(halconImageFilePath))
						{
							string measurementImageName = viewModelTestScreen.GetMeasurementFileNameWithAdditionalInfo(meas.SampleNr, meas.MeasurementNr);
							if (!string.IsNullOrEmpty(measurementImageName))
							{
								File.Copy(halconImageFilePath, measurementImageName, true);
							}
						}
					}
					// A null shared percentage means none has been chosen yet. Both copies are set
					// to 100 and then the percentage dialog is shown. Whatever it leaves in the
					// shared percentage is copied to both copies.
					bool showPercentageInput = false;
					if (_machineParameters.ResultcodePercentage == null)
					{
						showPercentageInput = true;
						_machineParameters.ResultcodePercentage = new byte?(100);
					}
					dbmeas.ResultcodePercentage = _machineParameters.ResultcodePercentage;
					meas.ResultcodePercentage = _machineParameters.ResultcodePercentage;
					if (showPercentageInput)
					{
						joystickButtonFunctionalityHandler.WrapAroundRememberingProgrammableJoystickCommands(delegate
						{
							UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowGradingPercentage(_tester));
							dbmeas.ResultcodePercentage = _machineParameters.ResultcodePercentage;
							meas.ResultcodePercentage = _machineParameters.ResultcodePercentage;
						});
					}
				}
				else
				{
					// Codes without a percentage clear any old percentage on both copies.
					dbmeas.ResultcodePercentage = null;
					meas.ResultcodePercentage = null;
				}
				// Actions apply only to new measurements and are compared exactly. 4 disables both
				// copies, 8 returns false before any save, and 16 forces a remark dialog whose
				// text is stored only if confirmed. A combined value such as 12 matches none of
				// them.
				if (newmeas)
				{
					int i = _machineParameters.ResultCode.Action;
					if (i == 4)
					{
						dbmeas.Disabled = true;
						meas.Disabled = true;
					}
					if (i == 8)
					{
						return false;
					}
					if (i == 16)
					{
						joystickButtonFunctionalityHandler.WrapAroundRememberingProgrammableJoystickCommands(delegate
						{
							ViewModelRemark remark;
							remark = new ViewModelRemark(meas.Remark, "Measurement remark", "Forced by resultcode action for resultcode " + _machineParameters.ResultCode.CodeName, _tester);
							UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowRemark(remark));
							if (remark.Confirmed)
							{
								dbmeas.Remark = remark.Remark;
								meas.Remark = remark.Remark;
							}
						});
					}
				}
				// Saves only when the index or the percentage changed. Percentages are compared as
				// int?, so old null against new 100 counts as a change. Example: index 5 with no
				// percentage regraded to 5 at 100 gives a save.
				if (!(meas.ResultcodeIndex == oldResultcodeNr) || ((meas.ResultcodePercentage.HasValue ? new int?((int)meas.ResultcodePercentage.GetValueOrDefault()) : null) != (oldResultcodePercentage.HasValue ? new int?((int)oldResultcodePercentage.GetValueOrDefault()) : null)))
				{
					Trace.WriteLine(string.Format("ResultcodeIndex = {0}", meas.ResultcodeIndex));
					if (meas.ResultcodePercentage.HasValue)
					{
						Trace.WriteLine(string.Format("Grading percentage = {0}", meas.ResultcodePercentage));
					}
					_spcDataProviderInterface.Save();
					// Statistics are adjusted only when an existing measurement is regraded and
					// its old code is in the list. Gaining or losing Action 4 flips Disabled, and
					// the statistics are told to disable or enable the measurement.
					if (resultCodes != null && !newmeas && oldResultcodeNr.HasValue)
					{
						ISPCResultcode oldResultcode = resultCodes.Find(Predicates.ByResultcodeIndexNr(oldResultcodeNr.Value));
						if (oldResultcode != null && _machineParameters.ResultCode != null)
						{
							int oldResultcodeAction = oldResultcode.Action;
							int newResultcodeAction = _machineParameters.ResultCode.Action;
							viewModelTestScreen.MeasurementResultStatistics.ChangeGrading(meas, oldResultcode, _machineParameters.ResultCode, oldResultcodePercentage, meas.ResultcodePercentage);
							if (oldResultcodeAction == 4 && newResultcodeAction != 4 && meas.Disabled)
							{
								meas.Disabled = false;
								viewModelTestScreen.MeasurementResultStatistics.EnableMeasurement(meas);
							}
							if (newResultcodeAction == 4 && oldResultcodeAction != 4 && !meas.Disabled)
							{
								meas.Disabled = true;
								viewModelTestScreen.MeasurementResultStatistics.DisableMeasurement(meas);
							}
						}
					}
				}
				// The selection is re-verified before the count is checked again, and the user
				// must confirm. Eligible measurements have an open sample and either no old code
				// found in the list or an old code in the same group as the new one.
				if (!newmeas && viewModelTestScreen.SelectedSPCMeasurements.Count > 1)
				{
					viewModelTestScreen.VerifySelectedMeasurements();
					if (viewModelTestScreen.SelectedSPCMeasurements.Count > 1 && ShowConfirmRegradeMultipleMeasurementsMessageBox())
					{
						List<ISPCMeasurement> applyMeasurements = new List<ISPCMeasurement>();
						foreach (ISPCMeasurement spcMeasurement in viewModelTestScreen.SelectedSPCMeasurements)
						{
							ISPCSample spcSample = spcMeasurement.Sample;
							ISPCResultcode oldResultcode2 = null;
							if (spcMeasurement.ResultcodeIndex != null)
							{
								List<ISPCResultcode> spcResultCodes = resultCodes;
								long? resultcodeIndex = spcMeasurement.ResultcodeIndex;
								oldResultcode2 = spcResultCodes.Find(Predicates.ByResultcodeIndexNr(resultcodeIndex.Value));
							}
							if (spcSample != null && spcSample.EndDateTime == null && (oldResultcode2 == null || (oldResultcode2 != null && oldResultcode2.GroupNr == _machineParameters.ResultCode.GroupNr)))
							{
								applyMeasurements.Add(spcMeasurement);
							}
						}
						// Each eligible measurement gets the shared code and percentage. One Save
						// follows the whole loop.
						foreach (ISPCMeasurement applyMeasurement in applyMeasurements)
						{
							ISPCResultcode oldResultcode3 = null;
							if (applyMeasurement.ResultcodeIndex != null)
							{
								List<ISPCResultcode> spcResultCodes2 = resultCodes;
								long? resultcodeIndex = applyMeasurement.ResultcodeIndex;
								oldResultcode3 = spcResultCodes2.Find(Predicates.ByResultcodeIndexNr(resultcodeIndex.Value));
							}
							byte? oldResultcodePercentage3 = applyMeasurement.ResultcodePercentage;
							SetResultCode(applyMeasurement, new long?(_machineParameters.ResultCode.Index));
							applyMeasurement.ResultcodePercentage = _machineParameters.ResultcodePercentage;
							if (oldResultcode3 != null)
							{
								// Statistics are updated only for measurements that already had a
								// code. The percentage held before the overwrite is passed as the
								// old value.
								viewModelTestScreen.MeasurementResultStatistics.ChangeGrading(applyMeasurement, oldResultcode3, _machineParameters.ResultCode, oldResultcodePercentage3, meas.ResultcodePercentage);
							}
						}
						_spcDataProviderInterface.Save();
					}
				}
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
			return true;
		}


		/// <summary>
		/// Sets the index and then reloads the matching code object, so resultCodeIndex must have a
		/// value.
		/// </summary>
		private static void SetResultCode(ISPCMeasurement measurement, long? resultCodeIndex)
		{
			measurement.ResultcodeIndex = resultCodeIndex;
			measurement.SPCResultcode = _spcDataProviderInterface.GetSPCResultCodeByIndex(measurement.ResultcodeIndex.Value);
		}

		/// <summary>
		/// True only when the user answers Yes. The dialog's default button is No.
		/// </summary>
		private static bool ShowConfirmRegradeMultipleMeasurementsMessageBox()
		{
			return (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), Resources.Apply_resultcode_multiple_measurements_are_selected, Resources.Regrade_measurements, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false));
		}

		/// <summary>
		/// Grading is required unless this is a new measurement of an auto-result-code method. In
		/// that case it is skipped under automation, or when SPC warnings exist and the values
		/// don't fail them. A skip can still be overruled by IsGradingForMethodRequired.
		/// </summary>
		private static bool IsGradingRequired(bool newmeas, ISPCMeasurement meas, IMeasurement measresult, ISPCMethods method, IMethod method_setting)
		{
			bool gradingrequired = true;
			if (newmeas && method.AutoResultcode)
			{
				// The correlation factor is fetched even under automation, where it isn't used.
				double correlationfactor = _spcDataProviderInterface.GetSPCCorrelationFactor(meas);
				if (_tester.RunningAutomation)
				{
					gradingrequired = false;
				}
				else
				{
					SPCWarnings spcwarnings = method_setting.SPCWarnings;
					if (spcwarnings != null)
					{
						gradingrequired = spcwarnings.CheckIfValuesAreFail(measresult.TestResults, correlationfactor);
					}
				}
				if (!gradingrequired)
				{
					gradingrequired = IsGradingForMethodRequired(method);
				}
			}
			return gradingrequired;
		}

		/// <summary>
		/// False when the method has no group or the group can't be found. Otherwise true when the
		/// method isn't auto-coded, or when its configured code is missing or doesn't resolve.
		/// </summary>
		private static bool IsGradingForMethodRequired(ISPCMethods method)
		{
			int? resultcodeGroupNr = method.ResultcodeGroupNr;
			if (resultcodeGroupNr == null)
			{
				return false;
			}
			ISPCResultcodeGroup rcgr = _spcDataProviderInterface.GetResultcodeGroupFromNr(new int?(resultcodeGroupNr.Value));
			if (rcgr == null)
			{
				return false;
			}
			if (!method.AutoResultcode)
			{
				return true;
			}
			long? resultcodeIndex = method.ResultcodeIndex;
			return resultcodeIndex == null || _spcDataProviderInterface.GetSPCResultCodeByIndex(resultcodeIndex.Value) == null;
		}

		/// <summary>
		/// Loads the settings file, or creates it from default settings when absent. Exceptions are
		/// handled and not rethrown, so the result can be null after a failed load.
		/// </summary>
		public static GradingRunSettings GetGradingRunSettings()
		{
			Initialise();
			GradingRunSettings gradingRunSettings = null;
			try
			{
				string filepath = Path.Combine(_applicationDirectories.BaseDir, "GradingRunSettings.xml");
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
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
			return gradingRunSettings;
		}

		/// <summary>
		/// FileMode.CreateNew fails if the file already exists, and that error is only handled
		/// here. This is why SaveGradingRunSettings deletes the file first.
		/// </summary>
		private static void CreateGradingRunSettingsFile(string filepath, GradingRunSettings gradingRunSettings)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(GradingRunSettings));
				using (FileStream fs = new FileStream(filepath, FileMode.CreateNew))
				{
					serializer.Serialize(fs, gradingRunSettings);
				}
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
		}

		/// <summary>
		/// Returns null when opening or deserialising fails, or when the content isn't a
		/// GradingRunSettings.
		/// </summary>
		private static GradingRunSettings LoadGradingRunSettings(string filepath)
		{
			GradingRunSettings gradingRunSettings = null;
			try
			{
				FileStream fileStream = new FileStream(filepath, FileMode.Open);
				XmlSerializer serializer = new XmlSerializer(typeof(GradingRunSettings));
				gradingRunSettings = new GradingRunSettings();
				gradingRunSettings = (serializer.Deserialize(fileStream) as GradingRunSettings);
				fileStream.Close();
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
			return gradingRunSettings;
		}

		/// <summary>
		/// Uses the directories fetched by an earlier Initialise. It deletes the old file and
		/// writes a fresh one so that CreateNew succeeds.
		/// </summary>
		public static void SaveGradingRunSettings(GradingRunSettings gradingRunSettings)
		{
			try
			{
				string filepath = Path.Combine(_applicationDirectories.BaseDir, "GradingRunSettings.xml");
				if (File.Exists(filepath))
				{
					File.Delete(filepath);
				}
				Trace.WriteLine(gradingRunSettings.ToString());
				CreateGradingRunSettingsFile(filepath, gradingRunSettings);
			}
			catch (Exception e)
			{
				Utils.HandleException(e, false);
			}
		}

		/// <summary>
		/// Runs the grading window over a whole sample and does nothing when the measurement or the
		/// selection is null. If the passed method matches the history's method number, that method
		/// and the SPC method's group are used. Otherwise the history's own group and stored
		/// setting are used. Both must be present.
		/// </summary>
		public static void PerformGradingRun(ISPCMeasurement measurement, GradingRunSettings gradingRunSettings, IMethod method, IEnumerable<ISPCResultcode> resultCodes, TestResultType resultType, IList<ISPCMeasurement> selectedMeasurements)
		{
			ISPCResultcodeGroup rcgr;
			if (measurement == null || selectedMeasurements == null)
			{
				return;
			}
			Initialise();
			// MethodHistory must be non-null here, since its HistoryNr is read before any check.
			int historyNr = measurement.MethodHistory.HistoryNr;
			int? resultcodeGroupNr = null;
			IMethod mset = null;
			ISPCMethodHistory methodHistory = _spcDataProviderInterface.TryGetMethodHistoryFromHistorynr(historyNr);
			if (method != null && methodHistory != null && ((IBasicMethod)method).Nr == methodHistory.MethodNr)
			{
				ISPCMethods spcMethods = _spcDataProviderInterface.GetSPCMethodByNumber(methodHistory.MethodNr);
				if (spcMethods != null)
				{
					mset = method;
					resultcodeGroupNr = spcMethods.ResultcodeGroupNr;
				}
			}
			else if (methodHistory != null)
			{
				resultcodeGroupNr = methodHistory.ResultcodeGroupNr;
				mset = _spcDataProviderInterface.GetMethodSetting(methodHistory);
			}
			if (resultcodeGroupNr != null && mset != null)
			{
				rcgr = _spcDataProviderInterface.GetResultcodeGroupFromNr(resultcodeGroupNr);
				if (rcgr != null)
				{
					// The grading window is opened through the dispatcher action helper.
					TaskServices.PerformInvokeDispatcherAction(delegate
					{
						UtilsParentWindowTracking.WrapAroundShowDialogWindow(_gradingWindowServices.GetGradingWindow(rcgr, resultCodes, _tester, measurement.SampleNr, gradingRunSettings, mset, resultType));
					}, "GradingServices.PerformGradingRun, open grading window for grading run", true);
					// After the run, each graded selected measurement's code object is reloaded
					// from its possibly changed index.
					foreach (ISPCMeasurement measurement2 in selectedMeasurements)
					{
						if (measurement2.ResultcodeIndex != null)
						{
							SetResultCode(measurement2, measurement2.ResultcodeIndex);
						}
					}
				}
			}
		}
	}
}
